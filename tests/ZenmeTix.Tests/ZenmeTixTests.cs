/*
 * Builds a minimal portfolio, book, loader and app on the ZenmeTix base classes, then checks app
 * start-up and portfolio files, product units, validation messages, property paths, book
 * collections, notes and sheet names. TestApp hands the app a TestLoader built on the app's own
 * serializer. TestPortfolio writes itself with whatever serializer it is given, and the loader
 * reads it back and runs its post-load actions. In the first fact, Initialize must come before
 * Container, Serializer or Portfolios are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Xunit;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Units;
using ZenmeTix.Utility;

namespace ZenmeTix.Tests
{
    public class ZenmeTixTests
    {
        #region A minimal portfolio, book and app built on ZenmeTix's base classes

        /// <summary>
        /// Copy creates a fresh book with the same name and relies on SyncBaseProperties for
        /// everything else. The later facts show description, abbreviation, index, Uid and an
        /// independent copy of the notes all come across that way.
        /// </summary>
        public class TestBook : Book<TestBook>
        {
            public TestBook(string name, IPortfolio portfolio = null) : base(name, portfolio) { }

            public override TestBook Copy()
            {
                var copy = new TestBook(Name);
                copy.SyncBaseProperties(this);
                return copy;
            }

            /// <summary>
            /// A name of only spaces fails here with "Cannot be empty", as the validation fact
            /// shows.
            /// </summary>
            public override ValidationResult Validate() => ValidationHelper.IsNotNullOrWhiteSpace(Name);
        }

        public class TestData : IPortfolioData
        {
            public List<TestBook> Zones { get; set; } = new List<TestBook>();
            /// <summary>
            /// Books is ignored by JSON because it is the same list as Zones, which would otherwise
            /// be written twice.
            /// </summary>
            [JsonIgnore] public IEnumerable<IBook> Books => Zones;
            public IProductList Products { get; set; } = new ProductList();
            /// <summary>
            /// Notes has no default; the app fact fills it from the container so it round-trips as
            /// a concrete NoteCollection.
            /// </summary>
            public INoteCollection Notes { get; set; }
        }

        public class TestPortfolio : IPortfolio
        {
            public Guid Uid { get; } = Guid.NewGuid();
            public string Path { get; set; }
            public TestData Data { get; set; } = new TestData();
            IPortfolioData IPortfolio.Data => Data;
            public IPortfolioConfig Config => null;
            /// <summary>
            /// Falls back to Path when no path is given. It returns true whenever writing doesn't
            /// throw; a failed write surfaces as an exception, not false.
            /// </summary>
            public bool TrySaveToDisk(string path, JsonSerializer serializer)
            {
                using (var writer = File.CreateText(path ?? Path))
                    serializer.Serialize(writer, this);
                return true;
            }
            public IPortfolio Anonymize() => this;
        }

        public class TestLoader : IPortfolioLoader<TestPortfolio>
        {
            private readonly JsonSerializer _serializer;
            public TestLoader(JsonSerializer serializer) { _serializer = serializer; }
            /// <summary>
            /// Run in list order on every portfolio, both from files and from FromObject.
            /// </summary>
            public IList<Action<TestPortfolio>> PostLoadActions { get; } = new List<Action<TestPortfolio>>();
            public TestPortfolio FromFile(string filePath)
            {
                // Deserialization is routed through FromObject so file loads get the post-load
                // actions too.
                using (var reader = new JsonTextReader(File.OpenText(filePath)))
                    return FromObject(_serializer.Deserialize<TestPortfolio>(reader));
            }
            public TestPortfolio FromObject(TestPortfolio portfolio)
            {
                foreach (var action in PostLoadActions) action(portfolio);
                return portfolio;
            }
            IPortfolio IPortfolioLoader.FromFile(string filePath) => FromFile(filePath);
        }

        public class TestConfig : ApplicationConfiguration { }

        public class TestApp : App<TestPortfolio, TestConfig>
        {
            public TestApp() : base("ZenmeTixTestApp", null) { }
            /// <summary>
            /// The loader receives the IoC-aware serializer the app built, so interface-typed
            /// members such as Notes can be created on load.
            /// </summary>
            protected override IPortfolioLoader<TestPortfolio> GetLoader(JsonSerializer serializer) => new TestLoader(serializer);
            protected override TestConfig GetConfig() => new TestConfig();
        }

        #endregion

        // App start and portfolio files as the programs do them: Initialize builds the container,
        // the IoC-aware serializer and the portfolio collection; a saved portfolio comes back through
        // the loader with its products' units and its notes (an interface-typed collection that the
        // container creates); closing the active portfolio activates the next one.
        [Fact]
        public void App_initializes_saves_and_loads_portfolios_and_switches_the_active_one()
        {
            using (var app = new TestApp())
            {
                app.Initialize();
                Assert.True(Directory.Exists(ZenmeTix.IO.ZenmeTixEnvironment.Current.TempPath));

                var first = new TestPortfolio();
                first.Data.Products.AddRange(Products.DefaultProductList);
                first.Data.Products.SetUnitOfMeasurement(Products.Gas, UnitOfMeasurement.GasVolumes.MCF);
                first.Data.Notes = app.Container.Resolve<INoteCollection>();
                first.Data.Notes["Setup"] = new Note("Setup") { Text = "Two zones" };
                first.Data.Zones.Add(new TestBook("Upper", first));

                // GetTempFileName creates an empty file, which TrySaveToDisk then overwrites.
                var path = Path.GetTempFileName();
                Assert.True(first.TrySaveToDisk(path, app.Serializer));

                var loaded = app.Portfolios.Load.FromFile(path);
                Assert.Equal("Gas Volume - MCF", loaded.Data.Products.GetUnitOfMeasurementName(Products.Gas));
                Assert.IsType<NoteCollection>(loaded.Data.Notes);
                Assert.Equal("Two zones", loaded.Data.Notes["Setup"].Text);
                Assert.Equal("Upper", loaded.Data.Zones.Single().Name);

                // Trace of seen: subscribing yields null (nothing active). Activating first gives
                // first, and activating loaded gives loaded. Removing the active loaded falls back
                // to first, and removing first leaves null. The final parameterless Activate on
                // the empty collection adds no entry.
                var seen = new List<TestPortfolio>();
                using (app.Portfolios.ActiveChanged.Subscribe(seen.Add))
                {
                    app.Portfolios.Activate(first);
                    app.Portfolios.Activate(loaded);
                    app.Portfolios.Remove(loaded);
                    app.Portfolios.Remove(first);
                    app.Portfolios.Activate();
                }

                Assert.Equal(new[] { null, first, loaded, first, null }, seen);
                Assert.Empty(app.Portfolios);
            }
        }

        [Fact]
        public void Product_units_survive_remove_and_readd_and_are_copied_with_the_list()
        {
            var products = Products.DefaultProductList;
            products.SetUnitOfMeasurement(Products.Oil, UnitOfMeasurement.LiquidVolumes.CubicMeters);

            // After removal the indexer answers Product.None instead of throwing.
            products.Remove("Oil");
            Assert.Equal(Product.None, products["Oil"]);
            // The unit set before the removal is still attached when Oil is re-added.
            products.Add(Products.Oil);
            Assert.Equal(UnitOfMeasurement.LiquidVolumes.CubicMeters.Name, products.GetUnitOfMeasurementName(Products.Oil));

            // WithEquivalent returns a new list with Equivalent first and the units carried over;
            // the original stays without Equivalent, and a second call on the result throws.
            var withEquivalent = products.WithEquivalent();
            Assert.Equal(Products.Equivalent, withEquivalent[0]);
            Assert.Equal(UnitOfMeasurement.LiquidVolumes.CubicMeters.Name, withEquivalent.GetUnitOfMeasurementName(Products.Oil));
            Assert.DoesNotContain(Products.Equivalent, products);
            Assert.Throws<ArgumentException>(() => withEquivalent.WithEquivalent());

            // Units offered for a product follow its fluid type; the old and new fluid type names
            // are the same kind.
            var gasUnits = UnitHelpers.UnitsForProduct(new Product("Solution Gas", ProductFluidType.Gas, ProductAccountingCategory.Revenue), UnitOfMeasurementCollection.Default);
            // A Gas-type product gets the gas units, MCF then thousand cubic meters, whatever its
            // name.
            Assert.Equal(new[] { UnitOfMeasurement.GasVolumes.MCF, UnitOfMeasurement.GasVolumes.ThousandCubicMeters }, gasUnits);
            // An unknown unit name yields UnitOfMeasurement.Empty rather than an exception.
            Assert.Equal(UnitOfMeasurement.Empty, UnitOfMeasurementCollection.Default["no such unit"]);
        }

        [Fact]
        public void Validation_collects_every_failed_rule()
        {
            // NaN breaks both rules, so both messages are joined with a newline.
            Assert.Equal("Cannot be NaN" + Environment.NewLine + "Must be ≥ 0", ValidationHelper.IsPositiveOrZero(double.NaN).Message);
            Assert.True(ValidationHelper.IsPositiveOrZero(0).Success);

            // "A" passes and adds nothing; the null and the blank name each add one message,
            // joined by "|".
            var books = new IValidatable[] { new TestBook("A"), null, new TestBook(" ") };
            var all = books.ValidateAll("|");
            Assert.False(all.Success);
            Assert.Equal("Null input is invalid.|Cannot be empty", all.Message);

            // ReplaceNanWith swaps NaN for the given value before the rule runs: NaN becomes 1 and
            // passes x > 0, NaN becomes 0 and fails.
            Validator<double> positive = x => x > 0 ? ValidationResult.Successful : ValidationResult.Failure;
            Assert.True(positive.ReplaceNanWith(1)(double.NaN).Success);
            Assert.False(positive.ReplaceNanWith(0)(double.NaN).Success);
        }

        public class Holder
        {
            public List<TestBook> Items { get; set; } = new List<TestBook>();
            /// <summary>
            /// Fixed length of three, so index 2 can be written without growing the array.
            /// </summary>
            public double[] Values { get; set; } = new double[3];
            public Dictionary<string, Dictionary<string, double>> Table { get; set; } = new Dictionary<string, Dictionary<string, double>>();
        }

        // Inputs are bound to the model through property paths such as "x.Items[1].Name", written
        // from expressions and read back from text (distributions and trial data use them).
        [Fact]
        public void Property_paths_read_and_write_values_through_expressions_and_text()
        {
            var holder = new Holder();
            holder.Items.Add(new TestBook("A"));
            holder.Items.Add(new TestBook("B"));
            int index = 1;

            Expression<Func<Holder, string>> byExpression = x => x.Items[index].Name;
            Assert.Equal("B", Reflection.GetValueForExpression(holder, byExpression));

            // Rewrite replaces the captured index variable with its current value 1, giving plain
            // text that can be stored and parsed again.
            var text = Reflection.Rewrite(byExpression.Body).ToSerializableString("x");
            Assert.Equal("x.Items[1].Name", text);
            Assert.Equal(text, byExpression.Body.ToSerializableString("x"));

            // The parsed text is resolved against holder, and the chain from it is writable just
            // like one from a compiled expression.
            var parsed = Reflection.ExpressionFromString(holder, text);
            Assert.True(holder.TrySetValueToPropertyChain(parsed.GetExpressionChain(), "B2"));
            Assert.Equal("B2", holder.Items[1].Name);

            Expression<Func<Holder, double>> element = x => x.Values[2];
            Assert.True(holder.TrySetValueToPropertyChain(Reflection.Rewrite(element.Body).GetExpressionChain(), 4.5));
            Assert.Equal(4.5, Reflection.GetValueForExpression(holder, element));

            // Two bracketed keys in one segment index one after the other.
            holder.Table["Upper"] = new Dictionary<string, double> { ["Oil"] = 1.5 };
            // Each key of the nested dictionary becomes its own quoted bracket in one path
            // segment.
            Expression<Func<Holder, double>> twoKeys = x => x.Table["Upper"]["Oil"];
            var keysText = Reflection.Rewrite(twoKeys.Body).ToSerializableString("x");
            Assert.Equal("x.Table[\"Upper\"][\"Oil\"]", keysText);
            Assert.True(holder.TrySetValueToPropertyChain(Reflection.ExpressionFromString(holder, keysText).GetExpressionChain(), 2.5));
            Assert.Equal(2.5, holder.Table["Upper"]["Oil"]);
        }

        // The collection counts active books, following each book's IsActive.
        [Fact]
        public void Book_collection_tracks_active_books_and_rejects_duplicate_ids()
        {
            // Trace of counts: subscribing reports 2 at once, deactivating A gives 1, removing B
            // gives 0, adding C gives 1.
            var counts = new List<int>();
            var books = new BookCollection<TestBook> { new TestBook("A"), new TestBook("B") };
            using (books.ActiveItemCountChanged.Subscribe(counts.Add))
            {
                books[0].IsActive = false;
                books.Remove(books[1]);
                books.Add(new TestBook("C"));
            }
            Assert.Equal(new[] { 2, 1, 0, 1 }, counts);
            // A deactivated book also has its scenario weighting set to 0.
            Assert.Equal(0, books["A"].ScenarioWeighting);
            // A plain copy keeps the Uid, so the collection rejects it as a duplicate.
            Assert.Throws<ArgumentException>(() => books.Add(books["C"].Copy()));

            // Regenerating the Guid is what lets a copy sit beside its source.
            var renamed = books["C"].Copy("D", shouldRegenerateGuid: true);
            Assert.NotEqual(books["C"].Uid, renamed.Uid);
            Assert.Equal("D", renamed.Name);
        }

        // A book put in place through the indexer is followed for the active count instead of the
        // one it replaces, and the event names it as the new item; inserted books take their
        // position as Index, and a copy keeps description, abbreviation and index and gets its own notes.
        [Fact]
        public void Book_collection_replace_and_insert_keep_counts_and_indices_and_copies_keep_all_values()
        {
            var counts = new List<int>();
            var events = new List<System.Collections.Specialized.NotifyCollectionChangedEventArgs>();
            var books = new BookCollection<TestBook> { new TestBook("A"), new TestBook("B") };
            books.CollectionChanged += (sender, e) => events.Add(e);
            var old = books[1];
            var replacement = new TestBook("C") { IsActive = false };
            // Trace: 2 at subscription, 1 when active B is replaced by inactive C. Nothing changes
            // when old is deactivated, since it is no longer followed. The count returns to 2 when
            // C becomes active.
            using (books.ActiveItemCountChanged.Subscribe(counts.Add))
            {
                books[1] = replacement;
                old.IsActive = false;
                replacement.IsActive = true;
            }
            Assert.Equal(new[] { 2, 1, 2 }, counts);
            Assert.Same(replacement, events.Single().NewItems[0]);
            Assert.Same(old, events.Single().OldItems[0]);

            // Inserting at 0 renumbers every book, so A now has Index 1, which its copy below
            // keeps.
            books.Insert(0, new TestBook("D"));
            Assert.Equal(new[] { 0, 1, 2 }, books.Select(b => b.Index));

            var a = books["A"];
            a.Description = "Upper sand";
            a.Abbreviation = "U";
            var copy = a.Copy();
            Assert.Equal(("Upper sand", "U", 1), (copy.Description, copy.Abbreviation, copy.Index));

            // A copy's notes are its own.
            a.Notes["Setup"] = new Note("Setup") { Text = "Two zones" };
            // Editing the copy's notes and adding one must leave the original's text and count
            // untouched.
            copy = a.Copy();
            copy.Notes["Setup"].Text = "One zone";
            copy.Notes.Add(new Note("Extra"));
            Assert.Equal(("Two zones", 1), (a.Notes["Setup"].Text, a.Notes.Count));
        }

        // Notes are found by context even beside a note that has none; sheet names that differ only
        // in characters Excel refuses still come out distinct; a product list refuses a second
        // product of the same name put in through the indexer.
        [Fact]
        public void Notes_sheet_names_and_products_keep_their_names_apart()
        {
            // The first note has no context; lookups by "Setup" must still reach the named one.
            var notes = new NoteCollection { new Note() };
            notes["Setup"] = new Note("Setup") { Text = "Two zones" };
            Assert.Equal("Two zones", notes["Setup"].Text);

            // Both names clean to "Zone A_B", so the second one gets a " 001" suffix to stay
            // distinct.
            var names = ExcelHelpers.BuildSafeWorksheetNames(new[] { "Zone A/B", "Zone A?B" }, x => x, x => x);
            Assert.Equal("Zone A_B", names["Zone A/B"]);
            Assert.Equal("Zone A_B 001", names["Zone A?B"]);

            var products = Products.DefaultProductList;
            // Putting Oil into slot 1 would give two products one name, so the indexer throws and
            // names stay distinct.
            Assert.Throws<ArgumentException>(() => products[1] = products[0]);
            Assert.Equal(products.Count, products.Names.Distinct().Count());
        }
    }
}
