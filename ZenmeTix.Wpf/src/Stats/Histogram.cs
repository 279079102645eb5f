/*
 * Declares an internal Histogram class with an empty constructor.
 */
namespace Stats
{
    class Histogram
    {
        public Histogram()
        {
        }
    }
}
