/*
 * Once the view activates, it copies its ViewModel into DataContext, pushes the segment's active
 * state, notes source, guid, name and colour onto the card, and fills the included-zone list. The
 * trap type list is then filled from the shared text input library, and the model's current value
 * is added if it is missing, before the name and trap type get two-way bindings. Each binding is
 * tied to the activation's disposables, so it ends on deactivation.
 */
using System;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Legacy;

using ZenmeTix.Extensions;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ZenmeTix.Wpf.Converters;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using System.Windows.Controls;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public partial class ProspectSegmentTextInput
    {
        public ProspectSegmentTextInput()
        {
            InitializeComponent();

            this.WhenActivated(disposables =>
            {
                this.WhenAnyValue(v => v.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
                // Inactive segments stay visible but dimmed: true maps to full opacity and false
                // to 0.42.
                this.OneWayBind(ViewModel, vm => vm.Model.IsActive, v => v.ProspectSegmentTextInputsCard.Opacity, a => a ? 1 : 0.42).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Prospect.Data, v => v.ProspectSegmentTextInputsCard.NotesHaver).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Model.Guid, v => v.ProspectSegmentTextInputsCard.Namespace).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Model.Name, v => v.ProspectSegmentTextInputsCard.SubTitle).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Model.ColorHex, v => v.ProspectSegmentTextInputsCard.HeaderBackgroundBrush, ColorToBrushConverter.Instance).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.Model.Name, v => v.ProspectSegmentName.Text).DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.ZoneNamesAndColors, v => v.IncludedZones.ItemsSource).DisposeWith(disposables);

                // This is assigned directly rather than bound, so it uses the ViewModel present at
                // activation and is not refreshed if the ViewModel is later replaced.
                TrapTypeList.ItemsSource = ViewModel.TextInputLibrary.PS_TrapType.Items;
                if (!ViewModel.TextInputLibrary.PS_TrapType.Items.Contains(new StringItem(ViewModel.Model.TextInputs.TrapType)))
                {
                    ViewModel.TextInputLibrary.PS_TrapType.Items.Add(new StringItem(ViewModel.Model.TextInputs.TrapType));
                }
                this.Bind(ViewModel, vm => vm.Model.Name, v => v.ProspectSegmentName.Text).DisposeWith(disposables);
                this.Bind(ViewModel, vm => vm.Model.TextInputs.TrapType, v => v.TrapTypeList.Text).DisposeWith(disposables);
            });
        }
    }
}
