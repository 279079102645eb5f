/*
 * Holds a named group of correlation items and applies bulk edits to them. The view's buttons call
 * the three methods, and each one walks CorrelationItems and sets one property on every item's
 * Correlation.
 */
using System.Reactive.Linq;
using ReactiveUI;
using ZenmeTix.Volumetrics.Wpf;
using System.Reactive.Disposables;
using ZenmeTix.Utility;
using System.Linq.Expressions;

namespace ZenmeTix.Volumetrics.ConfigEditor.Wpf.Views.Distribution
{
    public class CorrelationFamilyViewModel : ReactiveObject
    {
        #region Properties

        private ReactiveUI.Legacy.ReactiveList<CorrelationItemViewModel> _CorrelationItems;
        public ReactiveUI.Legacy.ReactiveList<CorrelationItemViewModel> CorrelationItems
        {
            get { return _CorrelationItems; }
            set
            {
                // RaiseAndSetIfChanged raises PropertyChanged only when the new list differs from
                // the old one, so the view's one-way ItemsSource binding picks up a replaced list.
                this.RaiseAndSetIfChanged(ref _CorrelationItems, value);
            }
        }

        private string _Name;
        public string Name
        {
            get { return _Name; }
            set
            {
                this.RaiseAndSetIfChanged(ref _Name, value);
            }
        }

        #endregion

        #region Constructor

        public CorrelationFamilyViewModel(string name, ReactiveUI.Legacy.ReactiveList<CorrelationItemViewModel> items)
        {
            Name = name;
            // The given list is stored as it is, not copied, so items the caller adds to it later
            // also reach the view.
            CorrelationItems = items;
        }

        #endregion

        public void SetAllToZero()
        {
            // An empty list leaves nothing changed, and the same holds for the two methods below.
            foreach (var item in CorrelationItems)
            {
                item.Correlation.DefaultRho = 0;
            }
        }

        public void EnableDisableAll(bool result)
        {
            foreach (var item in CorrelationItems)
            {
                item.Correlation.IsEnabled = result;
            }
        }

        public void LockUnlockAll(bool result)
        {
            foreach (var item in CorrelationItems)
            {
                item.Correlation.IsReadOnly = result;
            }
        }
    }
}
