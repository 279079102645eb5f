/*
 * Gives the view the text inputs of the active prospect. Prospect follows the app's
 * active-prospect stream, skips nulls and updates on the UI thread. Each new prospect replaces
 * Model with its ProspectTextInputs. TextInputLibrary is read once from the app Config.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ReactiveUI;
using System;
using System.Reactive.Disposables;

namespace ZenmeTix.Volumetrics.Wpf.Views.Setup.TextInputs
{
    public class ProspectTextInputsViewModel : ReactiveObject
    {
        public IProspect Prospect => _Prospect.Value;
        private readonly ObservableAsPropertyHelper<IProspect> _Prospect;

        public TextInputLibraryModel TextInputLibrary { get; set; }

        /// <summary>
        /// Starts as an empty model, so bindings have a target before any prospect arrives.
        /// </summary>
        private ProspectTextInputsModel _Model = new ProspectTextInputsModel();
        public ProspectTextInputsModel Model
        {
            get => _Model;
            set => this.RaiseAndSetIfChanged(ref _Model, value);
        }

        public ProspectTextInputsViewModel()
        {
            _Prospect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects
                .ActiveChanged.WhereNotNull().ToProperty(
                    this, x => x.Prospect, scheduler: RxApp.MainThreadScheduler);

            TextInputLibrary = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.TextInputLibrary;

            this.WhenAnyValue(x => x.Prospect).Subscribe(_ =>
            {
                // WhenAnyValue emits the current value at once, which can be null before the first
                // active prospect.
                if (Prospect == null) return;

                Model = Prospect.Data.ProspectTextInputs;
            });
        }
    }
}
