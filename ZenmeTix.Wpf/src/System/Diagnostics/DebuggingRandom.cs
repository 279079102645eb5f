/*
 * Random-number generator that reports each value it hands out, tagged with a generated name for
 * the instance, and records which member created it through the caller-name attribute. Both the
 * seeded and the unseeded constructor leave the base sequence unchanged.
 */
using System;
using ZenmeTix;

namespace System.Diagnostics
{
    internal class DebuggingRandom : System.Random
    {
        /// <summary>
        /// Name from AnimalNameGenerator, set in spinUp by both constructors, that tags every
        /// report and the ToString output.
        /// </summary>
        private string _id;


        public DebuggingRandom([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            : base()
        {
            spinUp(propertyName);

            return;
        }


        public DebuggingRandom(int seed, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            : base(seed)
        {
            spinUp(propertyName);

            return;
        }


        public override int Next()
        {
            return echo(base.Next());
        }


        public override int Next(int maxValue)
        {
            return echo(base.Next(maxValue));
        }


        public override int Next(int minValue, int maxValue)
        {
            return echo(base.Next(minValue, maxValue));
        }


        public override void NextBytes(byte[] buffer)
        {
            base.NextBytes(buffer);
            // Only the word "bytes" is reported, not the buffer contents.
            echo<string>("bytes");
        }


        public override double NextDouble()
        {
            return echo(base.NextDouble());
        }


        public override string ToString()
        {
            return base.ToString() + ": " + _id;
        }


        private void spinUp(string source)
        {
            _id = AnimalNameGenerator.NewName();
            DebugHelper.Echo1($"Spinning up a new DebuggingRandom from {source}", $"DebuggingRandom {_id}");
            return;
        }


        /// <summary>
        /// Returns the value unchanged, so the overrides can wrap base calls inline.
        /// </summary>
        private T echo<T>(T rngValue)
        {
            DebugHelper.Echo1(rngValue, $"DebuggingRandom {_id}");
            return rngValue;
        }
    }
}
