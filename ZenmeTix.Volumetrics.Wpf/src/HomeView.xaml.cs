/*
 * Resolves its main view model from the Splat service locator when the view is built, then wires
 * the home screen to it each time the view is activated. On activation it binds version text, home
 * visibility, new-prospect inputs, commands and zoom. After the create and load commands return a
 * result, the open dialog is closed. Load failures raise a message box. Buttons open the import
 * window, the licence dialog and external shell targets. Most subscriptions are added to the
 * activation's disposables, so they end when the view deactivates.
 */
using ClosedXML.Excel;

using DynamicData.Binding;

using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Modernizer;
using ZenmeTix.Volumetrics.Wpf.Views.MMRAInput;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;

using MaterialDesignThemes.Wpf;

using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

using ReactiveUI;

using Splat;

using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using static System.ObservableExtensions;
using static System.Reactive.Linq.Observable;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class HomeView : HomeViewBase
    {
        public HomeView()
        {
            this.InitializeComponent();
            this.ViewModel = Locator.Current.GetService<MainViewModel>();

            // This block runs on every activation, and anything added with DisposeWith is disposed
            // when the view deactivates.
            this.WhenActivated(disposables =>
            {
                // Home screen

                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(   this, 
                            v => v.DataContext)
                    .DisposeWith(disposables);

                this.OneWayBind( this.ViewModel,
                                 vm => vm.AppInfoText,
                                 view => view.Version.Text	);

                // True maps to Visible and false to Collapsed, so a hidden home view also gives up
                // its layout space instead of leaving a blank area.
                this.OneWayBind( this.ViewModel,
                                 vm => vm.ShouldShowHome,
                                 v => v.Visibility,
                                 x => x
                                           ? Visibility.Visible
                                         : Visibility.Collapsed );

                // The year is read from the local clock each time the view activates.
                this.CopyrightYear.Text = DateTime.Now.Year.ToString();

                // The validator rejects null or whitespace-only names and is given the "Prospect
                // name" label for the field.
                this.BindTextInput( this.ViewModel,
                                    vm => vm.NewProspectName,
                                    view => view.NewProspectNameInput.Text,
                                    validator: x => ValidationHelper.IsNotNullOrWhiteSpace( x,
                                                                                            "Prospect name" ))
                    .DisposeWith(disposables);


                this.Bind(  this.ViewModel,
                            vm => vm.NewProspectDateInput,
                            view => view.NewProspectDate.Text)
                .DisposeWith(disposables);

                this
                    .BindCommand(   this.ViewModel,
                                    vm => vm.CreateNewProspect,
                                    view => view.CreateNewProspectButton)
                    .DisposeWith(disposables);

                // WhenAnyObservable follows whichever view model is current. Each result
                // CreateNewProspect emits closes the open dialog. A failed execution reports
                // through ThrownExceptions and emits no result, so the dialog stays open.
                this.WhenAnyObservable(x => x.ViewModel.CreateNewProspect)
                    .InvokeCommand(DialogHost.CloseDialogCommand)
                    .DisposeWith(disposables);

                // The parameter observable supplies a null IProspect as the command argument, so
                // this button does not choose a prospect itself.
                this.BindCommand(   this.ViewModel,
                                    vm => vm.LoadProspect,
                                    view => view.LoadButton,
                                    Observable.Return<IProspect>(null))
                    .DisposeWith(disposables);

                // As with creation, only a completed load closes the dialog, and a failed load
                // leaves it open.
                this.WhenAnyObservable(x => x.ViewModel.LoadProspect)
                    .InvokeCommand(DialogHost.CloseDialogCommand)
                    .DisposeWith(disposables);

                // This subscribes to the view model captured at activation, not through
                // WhenAnyObservable. Observing ThrownExceptions shows one message box per failure
                // and stops ReactiveUI from passing the error to its default exception handler.
                this.ViewModel
                    .LoadProspect
                    .ThrownExceptions
                    .Do(ex => MessageBox.Show("There was a problem loading that file." + System.Environment.NewLine +
                                              "It could be a disk error or a corrupt file." + System.Environment.NewLine +
                                              "If the problem persists, contact TechSupport@vendor.example.",
                                              "Problem loading file"))
                    .Subscribe()
                    .DisposeWith(disposables);

                this.BindCommand(this.ViewModel, vm => vm.LoadDump, view => view.LoadSavedTrialsButton)
                    .DisposeWith(disposables);

                // Import MMRA Table

                this.BindCommand(this.ViewModel,
                                    vm => vm.OpenImportMMRAWindow,
                                    view => view.ImportMMRAButton)
                    .DisposeWith(disposables);

                // Each execution creates a new MMRAImport view and window, so repeated clicks open
                // separate windows.
                this.WhenAnyObservable(x => x.ViewModel.OpenImportMMRAWindow)
                    .Do(_ => DialogHelpers.ShowViewInNewWindow(this,
                                                                new MMRAImport(),
                                                                "MMRA Import"))
                    .Subscribe()
                    .DisposeWith(disposables);

                // References
                ShowThirdPartyLicensesButton
                    .Events()
                    .Click
                    .Subscribe(x => DialogHelpers.ShowWindowedDialog(this,
                                                                     new ThirdPartyLicensesViewModel(),
                                                                     "Open Source Software"))
                    .DisposeWith(disposables);

                // UseShellExecute is set so the operating system opens the target with its default
                // handler, because .NET Core does not use the shell by default.
                OpenWebsiteButton
                    .Events()
                    .Click
                    .Subscribe(x => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"http://www.vendor.example") { UseShellExecute = true }))
                    .DisposeWith(disposables);

                // The subject line appends the running app version after an encoded space.
                SendEmailButton
                    .Events()
                    .Click
                    .Subscribe(x => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"mailto://techsupport@vendor.example?subject=ZenmeTix.CyleDex%20" + ZenmeTix.Wpf.ZenmeTixApp.Current.AppVersion) { UseShellExecute = true }))
                    .DisposeWith(disposables);

                // Zoom Pane
                this.Bind(  this.ViewModel,
                            vm => vm.Zoom,
                            view => view.zoomPercentage.Text,
                            vmToViewConverterOverride: ZenmeTix.Wpf.Converters.PercentageConverter.Instance,
                            viewToVMConverterOverride: ZenmeTix.Wpf.Converters.PercentageConverter.Instance)
                    .DisposeWith(disposables);

                // Zoom holds a fraction and the slider shows a percentage. For example, Zoom 1.25
                // shows as 125, and moving the slider to 80 stores 0.8.
                this.Bind(  this.ViewModel,
                            vm => vm.Zoom,
                            view => view.zoomSlider.Value,
                            vmToViewConverter: x => x * 100,
                            viewToVmConverter: x => x / 100);

                // The fraction scales content directly, so a Zoom of 1.25 draws everything at 125%
                // width.
                this.OneWayBind(this.ViewModel,
                                vm => vm.Zoom,
                                view => view.zoomTransform.ScaleX);

                // Binding the same Zoom to ScaleY keeps the scaling uniform.
                this.OneWayBind(this.ViewModel,
                                vm => vm.Zoom,
                                view => view.zoomTransform.ScaleY);
            });
        }
    }
}
