// Stand-in for the RLM licence server client. There is no licence server behind it: every
// checkout is refused with the "no licence" status, so nothing is ever licensed.
namespace RLM
{
    public static class LicenseServer
    {
        /// <summary>Status of a granted request.</summary>
        public const int Ok = 0;

        /// <summary>Status of a refused request: the server holds no licence for the product.</summary>
        private const int NoLicense = -18;

        /// <summary>
        /// Asks the server at <paramref name="serverUrl"/> for <paramref name="count"/> seats of the
        /// product and version; returns the status of the request.
        /// </summary>
        public static int CheckOut(string serverUrl, string product, string version, int count)
        {
            return NoLicense;
        }

        /// <summary>Gives back seats checked out earlier.</summary>
        public static void CheckIn(string serverUrl, string product, string version, int count)
        {
        }
    }
}
