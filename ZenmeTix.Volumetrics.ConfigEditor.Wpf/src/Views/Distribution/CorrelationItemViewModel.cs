/*
 * Holds the state behind one correlation row: a display name and the CorrelationInfo it edits.
 * Both properties raise change notifications, so the bound view follows them.
 */
using ReactiveUI;
using ReactiveUI.Legacy;

using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;


using ZenmeTix.Utility;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;

using Newtonsoft.Json;

using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class CorrelationItemViewModel : ReactiveObject
    {
        private string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Name, value);
            }
        }

        /// <summary>
        /// This placeholder, with DefaultRho 0, is replaced as soon as the constructor runs.
        /// </summary>
        private CorrelationInfo _Correlation = new CorrelationInfo() { DefaultRho = 0};
        public CorrelationInfo Correlation
        {
            get
            {
                return _Correlation;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Correlation, value);
            }
        }

        /// <summary>
        /// Correlation is assigned first so that Name is read from the new info. Name is copied
        /// once and does not follow later changes to Correlation.Name.
        /// </summary>
        public CorrelationItemViewModel(CorrelationInfo correlDef)
        {
            Correlation = correlDef;
            Name = Correlation.Name;

        }
    }
}
