using System;

namespace ZenmeTix.Licensing
{
    /// <summary>
    /// The licence an application is created with before its real licence is applied. No key or
    /// licence server stands behind it, so it grants nothing: checking out a seat is refused as no
    /// licence found (status 0: no server was asked), which the programs' licence message reports.
    /// </summary>
    public sealed class ForeverLicense : ILicense
    {
        public static ForeverLicense Default { get; } = new ForeverLicense();

        public void CheckOut(int count)
        {
            throw new LicenseNotFoundException("No licence is available: this copy holds no licence key.", 0);
        }

        public void CheckIn()
        {
        }

        public DateTime Expiration => DateTime.MinValue;

        public int DaysUntilExpiration => 0;

        public bool IsPermanent => false;
    }
}
