/*
 * Exposes the application's current licence and a WithinWarningPeriod flag that is recomputed
 * whenever the licence's days until expiration or its permanence changes. The flag is true only
 * for a non-permanent licence with fewer days left than LicenseHelpers.WarningPeriod.
 */
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Licensing;

namespace ZenmeTix.Wpf.Controls
{
	public class LicenseControlViewModel: ReactiveObject
	{
		public LicenseControlViewModel()
		{
			this.License = ZenmeTixApp.Current.License;

			this.WhenAnyValue(
				x => x.License.DaysUntilExpiration,
				x => x.License.IsPermanent
			)
			.Select(x => x.Item1 < LicenseHelpers.WarningPeriod && !x.Item2)
			.ToProperty(this, x => x.WithinWarningPeriod, out _WithinWarningPeriod);
		}

		public ILicense License { get; }

		#region Observable Properties

		public bool WithinWarningPeriod => this._WithinWarningPeriod.Value;
		readonly ObservableAsPropertyHelper<bool> _WithinWarningPeriod;

		#endregion Observable Properties
	}
}
