namespace ZenmeTix.Random
{
    /// <summary>
    /// Makes colours for zones, levels, segments and wells, written as "#RRGGBB".
    /// </summary>
    public static class ColorGenerator
    {
        private static readonly System.Random _random = new System.Random();

        public static string NewHex() => NewHex(_random);

        /// <summary>
        /// The same generator state gives the same colour.
        /// </summary>
        public static string NewHex(System.Random random)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", random.Next(256), random.Next(256), random.Next(256));
        }
    }
}
