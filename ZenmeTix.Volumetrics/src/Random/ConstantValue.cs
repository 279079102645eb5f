namespace ZenmeTix.Random
{
    /// <summary>
    /// A generator that always gives the same value, for calculations that must repeat exactly.
    /// </summary>
    public class ConstantValue : System.Random
    {
        private readonly double _value;

        public ConstantValue(double value)
        {
            _value = value;
        }

        /// <summary>
        /// Every draw of a derived Random goes through Sample.
        /// </summary>
        protected override double Sample() => _value;
    }
}
