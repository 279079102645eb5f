/*
 * Exposes a zone's product identification to a WPF view: setting Zone also notifies Book, and a
 * reactive pipeline watches Zone.ProductIdentification, drops nulls and publishes the latest value
 * as ProductsModel. The CO2 flag is read once from app config.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using ZenmeTix.Extensions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Options;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{

    public class IdentifyProductsViewModel : ReactiveObject, IBookDataViewModel
    {

        private IZone _Zone;

        private bool _AllowCO2Sequestration;

        private readonly ObservableAsPropertyHelper<ProductIdentificationModel> _ProductsModel;

        public IdentifyProductsViewModel()
        {
            // ProductsModel stays null until a non-null model appears, then keeps its last value
            // while the source is null.
            _ProductsModel =
                this.WhenAnyValue(x => x.Zone.ProductIdentification)
                    .Select(x => x)
                    .WhereNotNull()
                    .ToProperty(this, x => x.ProductsModel);

            this.AllowCO2Sequestration = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.AllowCO2Sequestration;
        }

        public IZone Zone
        {
            get { return this._Zone; }
            set
            {
                this.RaiseAndSetIfChanged(ref this._Zone, value);
                // Book reads Zone, so bindings to Book need this notice too.
                this.RaisePropertyChanged(nameof(this.Book));
            }
        }

        public IBook Book
        {
            get { return this.Zone; }
            // Any book that is not a Zone sets Zone to null.
            set { this.Zone = value as Zone; }
        }

        public bool AllowCO2Sequestration
        {
            get { return this._AllowCO2Sequestration; }
            set { this.RaiseAndSetIfChanged(ref this._AllowCO2Sequestration, value); }
        }

        public ProductIdentificationModel ProductsModel
        {
            get { return this._ProductsModel.Value; }
        }

    }

}
