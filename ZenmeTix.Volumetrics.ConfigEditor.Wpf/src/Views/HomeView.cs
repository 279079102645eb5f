/*
 * Home screen control that resolves the shared MainViewModel from the Splat locator, binds it as
 * DataContext on activation, shows the application version and opens a licenses dialog from a
 * button. Subscriptions made on activation are disposed when the view deactivates.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Windows;
using MahApps.Metro.Controls;
using ReactiveUI;
using Splat;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;


namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views {
  public class HomeViewBase : ReactiveUserControl<MainViewModel> { }

  public partial class HomeView {
    public HomeView() {
      InitializeComponent();

      // The view model is set in the constructor, before activation, so the DataContext binding
      // below has a value on its first pass.
      ViewModel = Locator.Current.GetService<MainViewModel>();

      this.WhenActivated(disposables => {
        this
          .WhenAnyValue(v => v.ViewModel)
          .BindTo(this, v => v.DataContext)
          .DisposeWith(disposables);

        // Application.Current must be the App type here, or the cast throws.
        var app = (App)Application.Current;

        VersionLabel.Text = app.Version.ToString();

        ShowThirdPartyLicensesButton
          .Events()
          .Click
          .Subscribe(x => DialogHelpers.ShowWindowedDialog(this, new ThirdPartyLicensesViewModel(), "Open Source Software"))
          .DisposeWith(disposables);
      });
    }
  }
}
