namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// A view of one distribution's parameters, as built by <see cref="DistributionParameterView.CreateFromViewModel"/>.
    /// </summary>
    public interface IDistributionParameterView
    {
    }
}
