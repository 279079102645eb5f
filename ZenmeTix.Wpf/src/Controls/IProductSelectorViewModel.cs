namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Selector over the portfolio's products, as shown by <see cref="ProductSelector"/>.
    /// </summary>
    public interface IProductSelectorViewModel : ISelectorViewModel<ISelectorItemViewModel<Product>>
    {
    }
}
