using System;
using RLM;

namespace ZenmeTix.Licensing
{
    /// <summary>
    /// A licence checked out from the RLM licence server at the application's licence URL.
    /// </summary>
    public class RLMLicense : ILicense
    {
        readonly string _ServerUrl;
        readonly string _Product;
        readonly string _Version;
        int _CheckedOut;

        public RLMLicense(string serverUrl, string product, string version)
        {
            _ServerUrl = serverUrl;
            _Product = product;
            _Version = version;
        }

        /// <summary>
        /// Throws <see cref="LicenseNotFoundException"/> with the server's status when the server
        /// does not grant the seats.
        /// </summary>
        public void CheckOut(int count)
        {
            var status = LicenseServer.CheckOut(_ServerUrl, _Product, _Version, count);
            if (status != LicenseServer.Ok)
            {
                throw new LicenseNotFoundException($"No {_Product} {_Version} licence was granted by {_ServerUrl}.", status);
            }

            _CheckedOut = count;
        }

        public void CheckIn()
        {
            if (_CheckedOut > 0)
            {
                LicenseServer.CheckIn(_ServerUrl, _Product, _Version, _CheckedOut);
                _CheckedOut = 0;
            }
        }

        /// <summary>
        /// Only a granted checkout carries an expiration; until then the licence counts as expired.
        /// </summary>
        public DateTime Expiration { get; private set; } = DateTime.MinValue;

        public int DaysUntilExpiration => Math.Max(0, (Expiration - DateTime.Today).Days);

        public bool IsPermanent => false;
    }
}
