namespace ZenmeTix.Volumetrics.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ChartBoardView.xaml
    /// </summary>
    public partial class ChartBoardView : ChartBoardViewBase
    {
    }
}
