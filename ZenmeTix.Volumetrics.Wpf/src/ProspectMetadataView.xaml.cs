/*
 * Code-behind for the prospect metadata view, which wires the view model to the metadata inputs,
 * the saved-file display, two file commands and the CO2 option. All bindings are made inside
 * WhenActivated and added to its disposables, so they last only while the view is active. The view
 * model's OpenFileLocation and CopyLinkToClipboard commands do no work themselves; the view
 * subscribes to them and performs the shell and clipboard actions here.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using ZenmeTix.Extensions;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Helpers;

using MaterialDesignThemes.Wpf;

using ReactiveUI;

using ZenmeTixApp = ZenmeTix.App<ZenmeTix.Volumetrics.Models.IProspect, ZenmeTix.Volumetrics.IAppConfig>;


namespace ZenmeTix.Volumetrics.Wpf.Views
{
	public partial class ProspectMetadataView
		: ProspectMetadataViewBase
	{

		#region Constructors

		public ProspectMetadataView()
			: base()
		{
			InitializeComponent();
			DateInput.WithCalendarMode(System.Windows.Controls.CalendarMode.Decade);
			this.WhenActivated(disposables =>
			{
				// Mirrors ViewModel into DataContext so that any XAML bindings resolve against the
				// same view model as these code bindings.
				this.WhenAnyValue(v => v.ViewModel)
					.BindTo(this, v => v.DataContext)
					.DisposeWith(disposables);


				this.OneWayBind(ViewModel, vm => vm.Prospect.Data, v => v.MetadataCard.NotesHaver)
					.DisposeWith(disposables);


				// The last argument passes ValidationHelper.IsNotNullOrWhiteSpace as the check for
				// the name; the other name inputs get no such check.
				this.BindTextInput(ViewModel, vm => vm.Prospect.Data.Metadata.Name, v => v.NameInput.Text, null, null, null, null, x => ValidationHelper.IsNotNullOrWhiteSpace(x))
					.DisposeWith(disposables);

				this.BindTextInput(ViewModel, vm => vm.Prospect.Data.Metadata.AnalystName, v => v.AnalystNameInput.Text)
					.DisposeWith(disposables);

				// CreationDate is bound one way, so text typed into DateInput is never written
				// back to the metadata.
				this.OneWayBind(ViewModel, vm => vm.Prospect.Data.Metadata.CreationDate, v => v.DateInput.Text)
					.DisposeWith(disposables);

				this.BindTextInput(ViewModel, vm => vm.Prospect.Data.Metadata.Description, v => v.DescriptionInput.Text)
					.DisposeWith(disposables);

				this.OneWayBind(ViewModel, vm => vm.Prospect.Path, v => v.ProspectFileName.Text)
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Prospect.Path, v => v.ProspectFileNamePopup.IsEnabled, x => !String.IsNullOrWhiteSpace(x))
					.DisposeWith(disposables);
				// An unsaved prospect (null or blank path) shows "<<not saved yet>>"; a path such
				// as C:\data\north.prospect shows "north".
				this.OneWayBind(ViewModel, vm => vm.Prospect.Path, v => v.ProspectFileName.Text, x => String.IsNullOrWhiteSpace(x) ? "<<not saved yet>>" : System.IO.Path.GetFileNameWithoutExtension(x))
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Prospect.Path, v => v.ProspectFileName2.Text, x => String.IsNullOrWhiteSpace(x) ? "<<not saved yet>>" : System.IO.Path.GetFileNameWithoutExtension(x))
					.DisposeWith(disposables);
				this.OneWayBind(ViewModel, vm => vm.Prospect.Path, v => v.ProspectPath.Text)
					.DisposeWith(disposables);
				this.BindCommand(ViewModel, vm => vm.OpenFileLocation, v => v.OpenFileLocation)
					.DisposeWith(disposables);
				// Runs each time the command executes; the command only runs when the path is
				// non-blank, so GetDirectoryName gets a real path, e.g. C:\data\north.prospect
				// opens C:\data. UseShellExecute lets the shell open the folder.
				this.WhenAnyObservable(x => x.ViewModel.OpenFileLocation)
					.Subscribe(_ =>
					{
						Process.Start(new ProcessStartInfo(Path.GetDirectoryName(ViewModel.Prospect.Path)) { UseShellExecute = true });
					})
					.DisposeWith(disposables);


				this.BindCommand(ViewModel, vm => vm.CopyLinkToClipboard, v => v.CopyPathToClipboard)
					.DisposeWith(disposables);
				this.WhenAnyObservable(x => x.ViewModel.CopyLinkToClipboard)
					.Subscribe(_ => System.Windows.Clipboard.SetText($@"file:///{ViewModel.Prospect.Path}"))
					.DisposeWith(disposables);


				this.Bind(ViewModel, vm => vm.Prospect.Config.IsCO2Enabled, v => v.EnableCO2Functionality.IsChecked)
					.DisposeWith(disposables);
				// The CO2 panel is collapsed, taking no layout space, unless the app configuration
				// allows CO2 sequestration.
				this.OneWayBind(ViewModel, vm => vm.AllowCO2Sequestration, v => v.EnableCO2FunctionalityPanel.Visibility, a => (a) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed)
					.DisposeWith(disposables);
			});
		}
		#endregion Constructors
	}

	public partial class ProspectUnitsViewBase
		: ReactiveUserControl<ProspectUnitsViewModel>
	{

		#region Constructors

		/// <summary>
		/// Fixes the ReactiveUserControl view model type to ProspectUnitsViewModel.
		/// </summary>
		public ProspectUnitsViewBase()
		{
		}
		#endregion Constructors
	}
}
