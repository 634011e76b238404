/*
 * Converts doubles to and from strings with a fixed dot as decimal separator and no group
 * separator, whatever the machine's culture. Reading also accepts a comma as decimal separator.
 * stringToDouble tries the comma format first when the text has a comma and no dot, then the dot
 * format, then the comma format again, and throws only if both formats fail. isConvertableToDouble
 * wraps that parse, and executeUnitTests checks a set of inputs against their expected results.
 */
using System;
using System.Globalization;

namespace pelriVio.UtilsMirror.General.PrimitiveUtils
{
    public class LinConvert
    {
        /// <summary>
        /// Negative numbers are written with a leading minus, as "-1.5". The empty group separator
        /// means thousands are never grouped on output.
        /// </summary>
        private static NumberFormatInfo nfi = new NumberFormatInfo() { NumberDecimalSeparator = ".", NumberGroupSeparator = "", NumberNegativePattern = 1, CurrencyDecimalSeparator = ".", CurrencyGroupSeparator = "", NegativeSign="-" };
        private static NumberFormatInfo nfiFallbackForReading = new NumberFormatInfo() { NumberDecimalSeparator = ",", NumberGroupSeparator = "", NumberNegativePattern = 1, CurrencyDecimalSeparator = ",", CurrencyGroupSeparator = "", NegativeSign = "-" };
        public static string doubleToString(double toBeConverted)
        {
            return toBeConverted.ToString(nfi);
        }

        public static string doubleToString(double toBeConverted, int decimalPlaces)
        {
            // Negative counts are clamped to zero. With 2, the format is "F2" and 1.5 becomes
            // "1.50".
            if (decimalPlaces <= 0)
                decimalPlaces = 0;
            string sFormat = string.Format("F{0}", decimalPlaces);
            return toBeConverted.ToString(sFormat, nfi);
        }

        public static double stringToDouble(string toBeConverted)
        {
            // Null, empty and whitespace-only text read as 0.0 rather than throwing.
            if (string.IsNullOrWhiteSpace(toBeConverted))
            {
                return 0.0;
            }

            try
            {
                // Text such as "-1,2" has only a comma, so it is read as -1.2. If that parse
                // fails, the dot format below is still tried.
                if (toBeConverted.IndexOf(",") > -1 && toBeConverted.IndexOf(".") == -1)
                {
                    return Convert.ToDouble(toBeConverted, nfiFallbackForReading);
                }
            }
            catch (Exception e)
            {

            }

            try
            {
                return Convert.ToDouble(toBeConverted, nfi);
            }
            catch (Exception e)
            {               
                try
                {
                    return Convert.ToDouble(toBeConverted, nfiFallbackForReading);
                }
                catch (Exception fallbackException)
                {
                    // The exception from the comma attempt reaches the caller, and the one from
                    // the dot attempt is dropped.
                    throw fallbackException;
                }
            }
        }

        public static bool isConvertableToDouble(string toBeConverted)
        {
            try
            {
                // Blank text counts as convertible, since stringToDouble returns 0.0 for it.
                stringToDouble(toBeConverted);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public static bool executeUnitTests()
        {
            // Each case folds into the overall result. The first three cases must parse to the
            // stated value with an exact comparison. The later cases pass only when stringToDouble
            // throws.
            bool bSuccessOverAll = true;

            bool bSuccess = true;
            double dTestValue = -1.0;
            try
            {
                dTestValue = stringToDouble("");
            }
            catch (Exception e)
            {
                bSuccess = false;
            }
            bSuccessOverAll &= bSuccess && dTestValue == 0;

            bSuccess = true;
            dTestValue = -1.0;
            try
            {
                dTestValue = stringToDouble("-1,2");
            }
            catch (Exception e)
            {
                bSuccess = false;
            }
            bSuccessOverAll &= bSuccess && dTestValue == -1.2;


            bSuccess = true;
            dTestValue = -1.0;
            try
            {
                dTestValue = stringToDouble("-1.2");
            }
            catch (Exception e)
            {
                bSuccess = false;
            }
            bSuccessOverAll &= bSuccess && dTestValue == -1.2;

            // Here success starts false and is set only by an exception, so mixed separators such
            // as "100,000.00" must be rejected.
            bSuccess = false;
            dTestValue = -1.0;
            try
            {
                dTestValue = stringToDouble("100,000.00");
            }
            catch (Exception e)
            {
                bSuccess = true;
            }
            bSuccessOverAll &= bSuccess;

            bSuccess = false;
            dTestValue = -1.0;
            try
            {
                dTestValue = stringToDouble("100.000,00");
            }
            catch (Exception e)
            {
                bSuccess = true;
            }
            bSuccessOverAll &= bSuccess;

            bSuccess = false;
            dTestValue = -1.0;
            try
            {
                dTestValue = stringToDouble("asdf");
            }
            catch (Exception e)
            {
                bSuccess = true;
            }
            bSuccessOverAll &= bSuccess;

            return bSuccessOverAll;
        }
    }
}
