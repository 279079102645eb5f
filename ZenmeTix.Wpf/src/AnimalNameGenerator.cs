/*
 * Builds a random two-word name by pairing one adjective with one animal from fixed lists, drawing
 * both indexes from a single shared generator.
 */
namespace ZenmeTix
{
    /// <summary>
    /// Makes readable random names ("swift otter") for new items and for telling instances apart in logs.
    /// </summary>
    public static class AnimalNameGenerator
    {
        private static readonly string[] Adjectives =
        {
            "agile", "bold", "brave", "calm", "clever", "curious", "eager", "fierce", "gentle", "happy",
            "jolly", "keen", "lively", "lucky", "mighty", "nimble", "proud", "quick", "quiet", "swift"
        };

        private static readonly string[] Animals =
        {
            "badger", "beaver", "bison", "crane", "falcon", "ferret", "fox", "gecko", "heron", "ibex",
            "koala", "lynx", "marten", "moose", "otter", "owl", "panda", "puffin", "raven", "walrus"
        };

        private static readonly System.Random Source = new System.Random();

        public static string NewName()
        {
            // System.Random is not meant for concurrent calls, so the lock stops callers on
            // different threads from drawing from the shared Source at the same time.
            lock (Source)
            {
                // Next(Length) returns 0 to Length - 1, so each index stays in range. With 20
                // words in each list there are 400 possible names, and repeats can occur.
                return Adjectives[Source.Next(Adjectives.Length)] + " " + Animals[Source.Next(Animals.Length)];
            }
        }
    }
}
