namespace pelriVio.UtilsMirror.Revit.LinMath
{
    /// <summary>
    /// Contains functions to work with prime numbers
    /// </summary>
    public static class PrimeNumbers
    {
        /// <summary>
        /// Get a prime number which is bigger than the specified number.
        /// </summary>
        /// <param name="value">The desired min value.</param>
        /// <returns>A prime number bigger.</returns>
        public static int GetBiggerPrime(uint value)
        {
            // Each branch returns a fixed prime just above the next power of ten. For example, 500
            // gives 1_009.
            if (value <= 10)
                return 11;
            else if (value <= 100)
                return 101;
            else if (value <= 1_000)
                return 1_009;
            else if (value <= 10_000)
                return 10_007;
            else if (value <= 100_000)
                return 100_003;
            else if (value <= 1_000_000)
                return 1_000_003;
            else if (value <= 10_000_000)
                return 10_000_019;
            else if (value <= 100_000_000)
                return 100_000_007;
            else if (value <= 1_000_000_000)
                return 1_000_000_007;
            else
                return 0;
        }
    }
}
