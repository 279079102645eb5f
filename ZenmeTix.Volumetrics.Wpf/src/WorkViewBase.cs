using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class WorkViewBase : ReactiveUserControl<MainViewModel> {}
}
