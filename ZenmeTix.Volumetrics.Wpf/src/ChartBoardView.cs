namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <inheritdoc cref="ChartBoardViewBase"/>
    public partial class ChartBoardView
    {
        /// <summary>
        /// Custom locker object for static creation.
        /// </summary>
        static readonly object LockObj = new object();
    }
}
