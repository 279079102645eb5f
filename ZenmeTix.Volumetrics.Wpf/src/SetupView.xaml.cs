/*
 * Connects a zone book list to whichever prospect the app marks as active. On activation it binds
 * its view model as DataContext and listens for active-prospect changes. Each change rebuilds the
 * metadata and book list view models and installs add, copy, remove and import handlers that
 * capture that prospect. The import-special command asks for an .xlsm file and passes its path to
 * the view model's MMRA zone import.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ZenmeTix;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf;
using ZenmeTix.Wpf.Controls;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views
{
    public partial class SetupView : SetupViewBase
    {
        public SetupView()
        {
            this.InitializeComponent();

            // The view model is created once, before activation, so the DataContext binding below
            // has a value as soon as the view is activated.
            ViewModel = new SetupViewModel();

            // Everything added to disposables is torn down when the view deactivates and set up
            // again on the next activation.
            this.WhenActivated(disposables =>
            {
                this
                    .WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // Null active prospects are skipped, and the handler runs on the UI thread because
                // it replaces control view models.
                ZenmeTixApp.GetCurrent<Volumetrics.App>()
                    .Prospects
                    .ActiveChanged
                    .WhereNotNull()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(prospect =>
                    {
                        HandleProspectChanged(prospect);
                    })
                    .DisposeWith(disposables);

                var activeProspect = ZenmeTixApp.GetCurrent<Volumetrics.App>().Prospects.Active;

                IProductList defaultProductList = Products.DefaultProductList.Copy();

                // The button is enabled exactly when ImportSpecial is not executing, so a second
                // import cannot start while one runs. WhenAnyObservable follows the
                // BookList.ViewModel property, so this keeps working after SetViewModels swaps in
                // a new list view model.
                this
                    .WhenAnyObservable(x => x.BookList.ViewModel.ImportSpecial.IsExecuting)
                    .Select(x =>
                    {
                        if (x == true)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    })
                    .BindTo(this, x => x.BookList.ImportSpecialButton.IsEnabled)
                    .DisposeWith(disposables);

                this.BookList.ImportSpecialButton.Visibility = Visibility.Visible;
                this.BookList.ImportSpecialButtonText = "Import Zone from MMRA";

                // Runs on each ImportSpecial execution. When the zone count has reached MaxBooks
                // it shows a message and imports nothing.
                this
                    .WhenAnyObservable(x => x.BookList.ViewModel.ImportSpecial)
                    .Subscribe(_ =>
                    {
                        if (this.BookList.ViewModel.TotalBooksCount == this.BookList.ViewModel.MaxBooks)
                        {
                            MessageBox.Show("The maximum number of Zones has been reached.", "Cannot Import Zone", MessageBoxButton.OK);
                            return;
                        }

                        string filename = "";

                        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                        dialog.DefaultExt = ".xlsm";
                        dialog.Filter = "ZenmeTix MMRA file|*.xlsm";
                        dialog.FileName = "";

                        // ShowDialog returns a nullable bool, so only an explicit true counts;
                        // cancelling or an empty or whitespace file name returns without
                        // importing.
                        if (dialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(dialog.FileName))
                        {
                            filename = dialog.FileName;
                        }
                        else
                        {
                            return;
                        }

                        this.ViewModel.ImportZoneFromMMRA(filename);
                    })
                    .DisposeWith(disposables);


                // Re-runs whenever the item count changes, so zones added or removed later also
                // get HideAbbreviation set to false, not just the first batch.
                this
                    .WhenAnyValue(x => x.BookList.ViewModel.ItemViewModels.Count)
                    .Subscribe(_ =>
                    {
                        foreach (var item in BookList.ViewModel.ItemViewModels)
                        {
                            item.HideAbbreviation = false;
                        }
                    })
                    .DisposeWith(disposables);

            });
        }

        /// <summary>
        /// ViewModel.Prospect is set before the book list is rebuilt because the add handler reads
        /// this.ViewModel.Prospect for the zone color and gas conversion factor.
        /// </summary>
        private void HandleProspectChanged(IProspect prospect)
        {
            this.ViewModel.Prospect = prospect;
            this.MetadataView.ViewModel = new ProspectMetadataViewModel(prospect);
            SetViewModels(prospect);
        }

        private void SetViewModels(IProspect prospect)
        {

            // A fresh list view model is built for each prospect, and the handlers below are
            // replaced with closures over that prospect.
            this.BookList.ViewModel = BookListViewModel.Create(prospect.Data.Books, prospect.Config);

            this.BookList.ConfirmAddHandler = () =>
            {
                // Starts at book count plus one and counts up until no book has that exact name
                // after ToTitleCase. For example, with three books where one is already named
                // "Zone 4", it tries "Zone 4" and then settles on "Zone 5". Only books whose name
                // equals the bare form count as a clash, because the suffix is appended by the
                // caller.
                string createNewZoneName()
                {
                    // rename the new book so we can become unique.
                    int number = 1;
                    string newName = $"Zone {prospect.Data.Books.Count + number}".ToTitleCase();

                    while (prospect.Data.Books.Any(x => x.Name == newName))
                    {
                        number++;
                        newName = $"Zone {prospect.Data.Books.Count + number}".ToTitleCase();
                    }

                    return newName;
                }

                var newZone = new Zone(createNewZoneName() + " - Click here to edit", prospect);
                // The palette index is the zone count modulo the palette size, so colors cycle.
                // With 8 colors and 10 zones the new zone gets color 2.
                newZone.ColorHex = ZenmeTix.Wpf.Helpers.ColorHelpers.DefaultColors[this.ViewModel.Prospect.Data.Zones.Count % ZenmeTix.Wpf.Helpers.ColorHelpers.DefaultColors.Count];
                newZone.Random = new ZoneRandom();
                newZone.Random.RandomNumberSequenceOption = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.RandomNumberSequenceOption;
                // Uses Copy() of the "Universal" local template rather than the template object
                // itself.
                newZone.Chances.GeologicChance = ZenmeTixApp.GetCurrent<Volumetrics.App>().Config.LocalGeologicChanceTemplates["Universal"].Copy();
                newZone.GasConversionFactor = this.ViewModel.Prospect.Config.ProspectUnits.DefaultGasConversionFactor;
                return newZone;
            };

            this.BookList.ConfirmCopyHandler = (original) =>
            {
                // At the zone limit this returns null instead of a zone.
                if (this.BookList.ViewModel.TotalBooksCount == this.BookList.ViewModel.MaxBooks)
                {
                    MessageBox.Show("The maximum number of Zones has been reached.", "Cannot Copy Zone", MessageBoxButton.OK);
                    return null;
                }

                string createNewZoneName()
                {
                    // rename the new book so we can become unique.
                    int number = 1;
                    string newName = $"Zone {prospect.Data.Books.Count + number}".ToTitleCase();

                    while (prospect.Data.Books.Any(x => x.Name == newName))
                    {
                        number++;
                        newName = $"Zone {prospect.Data.Books.Count + number}".ToTitleCase();
                    }

                    return newName;
                }

                var copy = original.Copy();
                copy.Name = createNewZoneName() + " - Click here to edit";
                copy.Description = $"*copy of {original.Name}* {original.Description}";

                // Gives the copy its own Uid, because the removal handler finds a zone's
                // distributions and correlations by searching for its Uid string.
                copy.RegenerateGuid();

                // Takes the distribution mappings for the original zone's path mapped onto the
                // copy's path and merges them into the prospect's distributions.
                var sourceSubset = prospect.Distributions.Subset(DataPathHelper.To(original as Zone), DataPathHelper.To(copy as Zone));

                sourceSubset.MergeInto(prospect.Distributions);

                var corrSubset = prospect.Correlations.Subset(DataPathHelper.To(original as Zone), DataPathHelper.To(copy as Zone));

                // The Contains check stops correlations that are already present from being added
                // twice.
                foreach (var corr in corrSubset)
                {
                    if (!prospect.Correlations.Contains(corr))
                    {
                        prospect.Correlations.Add(corr);
                    }
                }

                CorrelationService.Current.RebuildViewModels(ViewModel.Prospect);
                return copy;
            };

            // Rebuilds the correlation view models again after the list has finished the copy.
            this.BookList.PostCopyAction = new System.Action<IBook, IBook>((original, copy) =>
            {
                //If the Book has been copied (and renamed) then we need to rebuild the Correlation/Distribution viewmodels.
                CorrelationService.Current.RebuildViewModels(ViewModel.Prospect);
            });

            // Removes every reference to the deleted zone's Uid: zone memberships in stratigraphic
            // levels, prospect segments and wells, the wells' Pwells tied to the zone, and
            // distributions and correlations whose paths mention it. Each loop iterates over a
            // ToList snapshot so it can remove from the collection it walks.
            this.BookList.PostRemovalAction = new System.Action<IBook>(original =>
            {
                #region remove association with the deleted book
                // remove BookSegments 
                foreach (StratigraphicLevelModel l in prospect.Data.StratigraphicLevels)
                {
                    foreach (var zm in l.ZoneMembers.ToList())  //ToList fixes Collection was modified exception
                    {
                        if (original.Uid == zm)
                        {
                            l.ZoneMembers.Remove(zm);
                        }
                    }

                }

                foreach (ProspectSegmentModel ps in prospect.Data.ProspectSegments)
                {
                    foreach (var zm in ps.ZoneMembers.ToList())
                    {
                        if (original.Uid == zm)
                        {
                            ps.ZoneMembers.Remove(zm);
                        }
                    }
                }

                foreach (WellModel w in prospect.Data.Wells)
                {
                    foreach (var zm in w.ZoneMembers.ToList())
                    {
                        if (original.Uid == zm)
                        {
                            w.ZoneMembers.Remove(zm);
                        }
                    }

                    foreach (PwellModel pw in w.Pwells.ToList())
                    {
                        if (pw.ZoneGuid == original.Uid)
                        {
                            w.Pwells.Remove(pw);
                        }
                    }

                }

                // remove all Distribution mappings associated
                foreach (IDistributionMapping dist in prospect.Distributions.ToList())
                {
                    // This is a substring test on the property path against the Uid in its
                    // ToString form.
                    if (dist.Property.Contains(original.Uid.ToString()))
                    {
                        prospect.Distributions.Remove(dist);
                    }
                }

                // remove all Correlations associated
                foreach (var corr in prospect.Correlations.ToList()) //ToList fixes Collection was modified exception
                {
                    if (corr.Parameters.Any(y => y.DataPath.Contains(original.Uid.ToString())))
                    {
                        prospect.Correlations.Remove(corr);                        
                    }
                }

                #endregion remove association with the deleted book
            });


            // Returns true when the file still needs the Modernizer, after telling the user why
            // the import stops.
            this.BookList.ImportModernizeCheckHandler = filename =>
            {
                bool shouldModernize = Volumetrics.Modernizer.Helpers.ShouldUpdate(filename, Volumetrics.Modernizer.Models.FileType.ProspectFile);

                if (shouldModernize)
                {
                    MessageBox.Show(
                        "Incoming file is not up to date. Please update the file with the Modernizer Tool and try again.",
                        "Unable to procede!",
                        MessageBoxButton.OK);
                }

                return shouldModernize;
            };

            // Compares each imported zone's chance component count with the first existing zone's
            // count. The value 9999 marks a prospect with no zones, and then no imported zone is
            // checked.
            this.BookList.ImportBookCheckHandler = listOfBooks =>
            {
                //check to see if imported file has the correct number of chances
                bool checkCC = true;

                int numChances = 9999;
                if (Lookup.ActiveProspect().Data.Zones.Count > 0)
                {
                    numChances = Lookup.ActiveProspect().Data.Zones.FirstOrDefault().Chances.GeologicChance.Components.Count;
                }

                foreach (var book in listOfBooks)
                {
                    // A mismatched zone gets a Copy() of the shared "Universal" template, and the
                    // warning is shown once per mismatched zone. The handler always returns true,
                    // so a mismatch never blocks the import.
                    if (((Zone) book).Chances.GeologicChance.Components.Count != numChances && numChances != 9999)
                    {
                        ((Zone) book).Chances.GeologicChance = ZenmeTixApp.GetCurrent<Volumetrics.App>()
                            .Config.SharedChanceTemplates["Universal"].Copy();
                        MessageBox.Show(
                            "Imported Chance Checklist is not the same as existing Zones. Replacing with Checklist defined in Config.",
                            "Warning", MessageBoxButton.OK);
                    }
                }

                return checkCC;
            };

            // The zone list card's notes are bound to the prospect's data object.
            this.ZoneListCard.NotesHaver = prospect.Data;
        }
    }
}
