/*
 * Lists third-party libraries with a name, an optional project URL and license text read from the
 * ThirdPartyLicenseData resources, and shows them in a view. ThirdPartyLicenses builds one static
 * list when the type is first used, and ThirdPartyLicensesViewModel hands that same list to every
 * view. The view binds the list to its items control and subscribes to each item's GoToProjectUrl
 * command, which opens the item's URL.
 */
using ZenmeTix.Extensions;
using MathNet.Numerics.Statistics;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Holds one library entry. Its setters raise change notifications, so bound UI updates if a
    /// field is changed later.
    /// </summary>
    public class ThirdPartyLicense : ReactiveObject
    {
        private string _Name;
        private string _License;
        private Uri _Url;


        public string Name
        {
            get => _Name;
            set => this.RaiseAndSetIfChanged(ref _Name, value);
        }

        public string License
        {
            get => _License;
            set => this.RaiseAndSetIfChanged(ref _License, value);
        }

        /// <summary>
        /// Stays null when the entry was created without a URL string.
        /// </summary>
        public Uri Url
        {
            get => _Url;
            set => this.RaiseAndSetIfChanged(ref _Url, value);
        }

        public ReactiveCommand<Unit, Unit> GoToProjectUrl { get; }


        public ThirdPartyLicense()
        {
            // The command does no work of its own. Opening the URL is done by
            // ThirdPartyLicensesView, which subscribes to it.
            GoToProjectUrl = ReactiveCommand.Create(() => { });
        }
    }


    /// <summary>
    /// Helper class for creating third-party license instances.
    /// </summary>
    public static class ThirdPartyLicenses
    {
        /// <summary>
        /// The license text is looked up under licenseResourceName when it is given, otherwise
        /// under the display name. For example, "Math.NET Numerics" reads the "MathNet" resource,
        /// while "Microsoft .NET" reads a resource with that exact name and gets no Url.
        /// ResourceManager.GetString returns null for a missing key. A malformed uriString makes
        /// the Uri constructor throw while the type is being initialized.
        /// </summary>
        private static ThirdPartyLicense create(
            string name,
            string uriString = null,
            string licenseResourceName = null)
        {
            var result = new ThirdPartyLicense();
            result.Name = name;

            if (uriString != null)
                    result.Url = new Uri(uriString);

            result.License = ThirdPartyLicenseData.ResourceManager
                    .GetString(licenseResourceName ?? name);

            return result;
        }


        /// <summary>
        /// Static field initializers run in textual order, so this field must stay above List. If
        /// it were moved below, List would hold null where this entry should be.
        /// </summary>
        public static ThirdPartyLicense ReactiveUi = create("ReactiveUi", "http://www.reactiveui.net/");

        public static IEnumerable<ThirdPartyLicense> List = new List<ThirdPartyLicense>()
        {
                ReactiveUi,
                create("HockeySDK", "https://github.com/bitstadium/HockeySDK-Windows"),
                create("Humanizer", "https://github.com/Humanizr/Humanizer"),
                create("MahApps.Metro", "http://mahapps.com/", "MahApps"),
                create("Material Design In XAML Toolkit", "http://materialdesigninxaml.net/", "MaterialDesign"),
                create("Math.NET Numerics", "https://numerics.mathdotnet.com/", "MathNet"),
                create("MoreLinq", "https://github.com/morelinq/MoreLINQ"),
                create("Newtonsoft.Json", "http://www.newtonsoft.com/json", "JsonNet"),
                create("OxyPlot", "http://www.oxyplot.org/"),
                create("ReactiveX", "http://reactivex.io/"),
                create("Splat", "https://github.com/paulcbetts/splat"),
                create("Microsoft .NET"),
        };
    }


    public partial class ThirdPartyLicensesView : UserControl, ReactiveUI.IViewFor<ThirdPartyLicensesViewModel>
    {
        #region V/C Stuff

        public static readonly DependencyProperty ViewModelProperty =
                DependencyProperty.Register(
                        nameof(ViewModel),
                        typeof(ThirdPartyLicensesViewModel),
                        typeof(ThirdPartyLicensesView),
                        new PropertyMetadata());


        public ThirdPartyLicensesViewModel ViewModel
        {
            get => (ThirdPartyLicensesViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object ReactiveUI.IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ThirdPartyLicensesViewModel)value;
        }

        #endregion


        /// <summary>
        /// The constructor leaves ViewModel unset, so nothing is listed until a caller assigns one.
        /// </summary>
        public ThirdPartyLicensesView()
        {
            InitializeComponent();

            // After the DataContext and ItemsSource bindings, the last binding walks every item of
            // a non-null list and subscribes to its GoToProjectUrl. Running that command opens the
            // item's Url through the shell, which uses the system's default handler. Items with a
            // null Url do nothing.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(v => v.ViewModel)
                        .BindTo(this, v => v.DataContext));

                // Bind one-way to full list
                d(this.OneWayBind(
                        ViewModel,
                        vm => vm.LicenseList,
                        v => v.LicenseList.ItemsSource));

                // With non-null list, watch for GoToProjectUrl commands.
                d(this.WhenAnyValue(v => v.ViewModel.LicenseList)
                        .WhereNotNull()
                        .SelectMany(x => x.Select(y => y.GoToProjectUrl
                                    .Subscribe(_ =>
                                    {
                                        // Through the shell, a URL opens with the
                                        // system's default handler for that scheme.
                                        if (y.Url != null) Process.Start(new ProcessStartInfo(y.Url.ToString()) { UseShellExecute = true });
                                    })))
                        .Subscribe());

            });
        }
    }


    /// <summary>
    /// Has no state of its own. Every instance returns the shared static list, so all views see the
    /// same item objects and commands.
    /// </summary>
    public class ThirdPartyLicensesViewModel
    {
        public IEnumerable<ThirdPartyLicense> LicenseList => ThirdPartyLicenses.List;
    }


    /// <summary>
    /// Sample data for third-party licenses.
    /// </summary>
    public static class ThirdPartyLicenseSampleData
    {
        /// <summary>
        /// A fixed paragraph of prose, unrelated to the ThirdPartyLicenseData resources.
        /// </summary>
        public static string License
            = @"Either the well was very deep, or she fell very slowly, for she had plenty of time as she went down to look about her and to wonder what was going to happen next. First, she tried to look down and make out what she was coming to, but it was too dark to see anything; then she looked at the sides of the well, and noticed that they were filled with cupboards and book-shelves; here and there she saw maps and pictures hung upon pegs. She took down a jar from one of the shelves as she passed; it was labelled 'ORANGE MARMALADE', but to her great disappointment it was empty: she did not like to drop the jar for fear of killing somebody, so managed to put it into one of the cupboards as she fell past it.";
    }
}
