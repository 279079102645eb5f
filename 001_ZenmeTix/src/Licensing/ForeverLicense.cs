using System;

namespace ZenmeTix.Licensing
{
    /// <summary>
    /// The licence an application is created with before its real licence is applied. No key or
    /// licence server stands behind it, so it grants nothing: checking out a seat is refused.
    /// </summary>
    public sealed class ForeverLicense : ILicense
    {
        public static ForeverLicense Default { get; } = new ForeverLicense();

        public void CheckOut(int count)
        {
            throw new UnauthorizedAccessException("No licence is available: this copy holds no licence key.");
        }

        public void CheckIn()
        {
        }

        public DateTime Expiration => DateTime.MinValue;

        public int DaysUntilExpiration => 0;

        public bool IsPermanent => false;
    }
}
