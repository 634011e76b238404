/*
 * Extension helpers for doubles: an absolute-tolerance check against zero and against another
 * value, and conversion to text that ignores the machine's culture.
 */
using System;
using System.Globalization;

namespace pelriVio.UtilsMirror.Common
{   
    public static class DoubleExtensions
    {
        public static bool IsAlmostZero(this double value , double tol = 1e-9) 
        {
            return Math.Abs(value) <= tol;
        }

        public static bool IsAlmostEqual(this double value1, double value2, double tol = 1e-9)
        {
            // The tolerance is absolute, not relative. With the default 1e-9, 1.0 and 1.0000000001
            // count as equal, but 1.0 and 1.00000001 do not.
            return (value1 - value2).IsAlmostZero(tol);
        }

        public static string ToStringInvariant(this double x, string format)
        {
            return x.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string ToStringInvariant(this double x)
        {
            return x.ToString(CultureInfo.InvariantCulture);
        }
    }

}
