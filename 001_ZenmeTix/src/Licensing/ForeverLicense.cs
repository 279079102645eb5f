using System;

namespace ZenmeTix.Licensing
{
    /// <summary>
    /// A permanent licence held by the application itself: it needs no licence server, its seats are
    /// checked out and in locally and it never expires.
    /// </summary>
    public sealed class ForeverLicense : ILicense
    {
        public static ForeverLicense Default { get; } = new ForeverLicense();

        private int checkedOut;

        public void CheckOut(int count)
        {
            checkedOut += count;
        }

        public void CheckIn()
        {
            checkedOut = 0;
        }

        public DateTime Expiration => DateTime.MaxValue;

        public int DaysUntilExpiration => (int)(Expiration - DateTime.Now).TotalDays;

        public bool IsPermanent => true;
    }
}
