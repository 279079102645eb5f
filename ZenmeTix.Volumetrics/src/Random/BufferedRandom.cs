using System.Collections.Generic;

namespace ZenmeTix.Random
{
    /// <summary>
    /// Draws from the generator it wraps. Between StartBuffering and ReturnBuffered every value
    /// drawn is also kept, so the values of one trial can be handed back after it.
    /// </summary>
    public class BufferedRandom : System.Random
    {
        private readonly System.Random _source;
        private readonly List<double> _buffer = new List<double>();
        private bool _isBuffering;

        public BufferedRandom(System.Random source)
        {
            _source = source;
        }

        /// <summary>
        /// The number of values drawn since buffering started.
        /// </summary>
        public int BufferCount => _buffer.Count;

        /// <summary>
        /// Starts keeping the values drawn, with an empty buffer.
        /// </summary>
        public void StartBuffering()
        {
            _buffer.Clear();
            _isBuffering = true;
        }

        /// <summary>
        /// Stops buffering and returns the values drawn since StartBuffering, in the order drawn.
        /// </summary>
        public double[] ReturnBuffered()
        {
            _isBuffering = false;
            var values = _buffer.ToArray();
            _buffer.Clear();
            return values;
        }

        /// <summary>
        /// Every draw of a derived Random goes through Sample.
        /// </summary>
        protected override double Sample()
        {
            var value = _source.NextDouble();
            if (_isBuffering)
            {
                _buffer.Add(value);
            }
            return value;
        }
    }
}
