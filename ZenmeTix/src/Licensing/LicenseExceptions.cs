using System;

namespace ZenmeTix.Licensing
{
    /// <summary>
    /// A licence refusal from the licence server, carrying the server's status code.
    /// </summary>
    public interface ILicenseException
    {
        int RLMStatusCode { get; }
    }

    /// <summary>
    /// No licence could be found for the product.
    /// </summary>
    public class LicenseNotFoundException : Exception, ILicenseException
    {
        public LicenseNotFoundException(string message, int rlmStatusCode) : base(message)
        {
            RLMStatusCode = rlmStatusCode;
        }

        public int RLMStatusCode { get; }
    }

    /// <summary>
    /// Every seat of the licence is checked out.
    /// </summary>
    public class LicenseCountExceededException : Exception, ILicenseException
    {
        public LicenseCountExceededException(string message, int rlmStatusCode) : base(message)
        {
            RLMStatusCode = rlmStatusCode;
        }

        public int RLMStatusCode { get; }
    }

    /// <summary>
    /// The licence has expired.
    /// </summary>
    public class LicenseExpiredException : Exception, ILicenseException
    {
        public LicenseExpiredException(string message, int rlmStatusCode) : base(message)
        {
            RLMStatusCode = rlmStatusCode;
        }

        public int RLMStatusCode { get; }
    }
}
