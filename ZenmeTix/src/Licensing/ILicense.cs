namespace ZenmeTix.Licensing
{
    /// <summary>
    /// A licence the application checks out while it runs and checks in when it closes.
    /// </summary>
    public interface ILicense
    {
        /// <summary>
        /// Checks out the given number of seats; throws when the licence cannot be granted.
        /// </summary>
        void CheckOut(int count);

        void CheckIn();

        System.DateTime Expiration { get; }

        int DaysUntilExpiration { get; }

        bool IsPermanent { get; }
    }
}
