/*
 * Exercises the Monte Carlo library end to end. A Simulator fed from a distribution map and a
 * correlation samples a two-property Model into trial storage, and storage dumps are written to
 * temp files and loaded back. Distribution parameters, the factory, correlation matrices, sample
 * statistics, trial ranking and filters, and the Excel exporter are each checked against
 * hand-worked values. Tests share only the nested Model and Config types; each builds its own
 * simulator, storage or files and deletes what it writes in a finally block. In the simulation
 * test, distributions and correlation are loaded before trials are set and properties registered,
 * and Run comes last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Random;
using Statistics = MathNet.Numerics.Statistics.Statistics;
using Xunit;
using ZenmeTix.Helpers;
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.DataExport.ExcelExporter;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Utility;

namespace ZenmeTix.Tests
{
    public class MonteCarloTests
    {
        /// <summary>
        /// Target object for the simulator and storage; its two doubles are reached through the
        /// paths "x.A" and "x.B".
        /// </summary>
        public class Model
        {
            public double A { get; set; }
            public double B { get; set; }
        }

        /// <summary>
        /// Empty subclass, so the Simulator constructor can be given a configuration instance with
        /// nothing overridden.
        /// </summary>
        private class Config : MonteCarloApplicationConfiguration
        {
        }

        // Running the Monte Carlo simulation: variables loaded from a distribution map and a
        // correlation, as the volumetrics App joins them, sampled by the engine into storage.
        [Fact]
        public void Simulation_samples_correlated_variables_as_the_inputs_imply()
        {
            // Both properties start at -1, a value no draw of the uniform can give, so the final
            // asserts can tell that the run put the original values back.
            var model = new Model { A = -1, B = -1 };
            var map = new DistributionMap
            {
                new DistributionMapping { Property = "x.A", Parameters = new NormalParameters.WithMeanStdDev(10, 2), IsEnabled = true },
                new DistributionMapping { Property = "x.B", Parameters = new UniformParameters.WithMinMax(0, 1), IsEnabled = true },
            };
            // The Simulator gets a fresh trial storage and a generator factory with a fixed seed,
            // so the sampled numbers do not change between runs.
            var simulator = new Simulator(new Config(), new BsonEncodedTrialDataStorage(), _ => new MersenneTwister(7));

            // Each mapping's property string is turned into an expression on the model, which is
            // how the simulator knows where to write each draw; a separately seeded generator is
            // passed for the distributions.
            simulator.LoadDistributionsFromMap(map, model, DistributionFactory.Default, new MersenneTwister(11),
                mapping => Reflection.ExpressionFromString(model, mapping.Property));
            // The correlation names the same paths used in the map, which ties it to the two
            // loaded distributions.
            simulator.AddCorrelation(new Correlation("x.A", "x.B", 0.8));
            simulator.Engine.Trials = 3000;
            // Registration happens after Trials is set, because the trial count is handed to
            // Register here.
            simulator.Storage.Register(model, x => x.A, simulator.Engine.Trials);
            simulator.Storage.Register(model, x => x.B, simulator.Engine.Trials);

            simulator.Engine.Run();

            // Entry 0 is the state stored when the run starts; the trials follow it.
            var a = simulator.Storage.GetTrialData(model, x => x.A).Skip(1).ToArray();
            // Skip(1) drops the start-of-run entry, so a and b hold exactly the 3000 sampled
            // trials.
            var b = simulator.Storage.GetTrialData(model, x => x.B).Skip(1).ToArray();
            Assert.Equal(3000, a.Length);
            Assert.InRange(a.Average(), 9.8, 10.2);
            // Normal(10, 2): the sample mean and standard deviation must land within about 2% and
            // 8% of 10 and 2.
            Assert.InRange(Statistics.StandardDeviation(a), 1.85, 2.15);
            Assert.All(b, x => Assert.InRange(x, 0d, 1d));
            // Uniform(0, 1) must keep every draw inside its bounds and have a mean near 0.5.
            Assert.InRange(b.Average(), 0.47, 0.53);
            // A Gaussian copula with linear rho 0.8 gives a rank correlation of 6/pi asin(0.4).
            Assert.InRange(MathNet.Numerics.Statistics.Correlation.Spearman(a, b), 0.76, 0.81);
            // After the run the variables hold their values from before it again.
            Assert.Equal(-1, model.A);
            // Restoring -1 shows the run does not leave the last trial's values in the model.
            Assert.Equal(-1, model.B);
        }

        // Loading a trial-data dump: a storage dumped to disk in the default format loads back with
        // its trials.
        [Fact]
        public void Trial_data_dump_loads_back_with_the_stored_trials()
        {
            // The values 1 and 2 are the state recorded by Reset, which becomes entry 0 of each
            // series.
            var model = new Model { A = 1, B = 2 };
            var storage = new BsonEncodedTrialDataStorage();
            storage.Register(model, x => x.A);
            storage.Register(model, x => x.B);
            storage.Reset();
            // Three stored trials give A = 1.5, 3, 4.5 and B = -1, -2, -3.
            for (int i = 1; i <= 3; i++)
            {
                model.A = i * 1.5;
                model.B = -i;
                storage.StoreCurrent();
            }
            // A unique name in the temp folder keeps parallel or repeated runs from colliding.
            var file = Path.Combine(Path.GetTempPath(), $"MonteCarloTests-{Guid.NewGuid()}.json");

            try
            {
                storage.DumpToDisk(model, file);
                // TryLoadFromDisk reports failure through its tuple rather than by throwing, so
                // the exception is only used as the assert message.
                var (loaded, instance, dataStorage, exception) = ITrialDataStorageExt.TryLoadFromDisk<Model>(file);

                Assert.True(loaded, exception?.ToString());
                // The loaded instance holds the last stored values, 4.5 for A.
                Assert.Equal(4.5, instance.A);
                // TrialCount is 3 even though each series has 4 entries, because the Reset entry
                // is not a trial.
                Assert.Equal(3, dataStorage.TrialCount);
                Assert.Equal(new[] { 1d, 1.5, 3, 4.5 }, dataStorage.GetTrialData(instance, x => x.A));
                // The explicit expression type selects the overload whose result is compared
                // against boxed values, hence the object array.
                Assert.Equal(new object[] { 2d, -1d, -2d, -3d }, dataStorage.GetTrialData<Model>(instance, (System.Linq.Expressions.Expression<Func<Model, double>>)(x => x.B)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A Beta-Pert fitted to two percentiles passes through them, whichever order the pairs come
        // in (cumulative or exceedance percentiles) and on negative values too.
        [Theory]
        [InlineData(0.1, 10, 12, 0.9, 20)]
        [InlineData(0.9, 20, 12, 0.1, 10)]
        [InlineData(0.1, 20, 12, 0.9, 10)]
        [InlineData(0.1, -20, -18, 0.9, -10)]
        public void Beta_pert_from_percentiles_passes_through_them(double p1, double v1, double likeliest, double p2, double v2)
        {
            // The four rows cover cumulative order, exceedance order, swapped values and
            // all-negative values; each must come out with the smaller value at P10 and the larger
            // at P90.
            var pert = BetaPert.WithPercentiles(p1, v1, likeliest, p2, v2);

            // The tolerance is 0.05 in value units, because the fit is checked through the inverse
            // CDF.
            Assert.Equal(Math.Min(v1, v2), pert.InverseCumulativeDistribution(0.1), 0.05);
            Assert.Equal(Math.Max(v1, v2), pert.InverseCumulativeDistribution(0.9), 0.05);
        }

        // Distribution parameters and their validation.
        [Theory]
        [InlineData(1, 2, 3, true)]
        [InlineData(3, 2, 1, false)]   // limits switched
        [InlineData(2, 2, 2, false)]   // limits equal
        [InlineData(1, 5, 3, false)]   // likeliest outside the limits
        public void Triangular_parameters_check_minimum_likeliest_maximum(double min, double mode, double max, bool valid)
        {
            // The rows expect validity only when minimum < likeliest < maximum; reversed, equal or
            // out-of-range values all fail.
            var parameters = new TriangularParameters(min, mode, max);

            Assert.Equal(valid, parameters.Validate().Success);
        }

        [Fact]
        public void Validation_reports_the_parameter_rules()
        {
            // Equal minimum, likeliest and maximum give a zero-width Pert, which is expected to be
            // rejected.
            Assert.False(new BetaPertParameters(5, 5, 5).Validate().Success);
            Assert.True(new BetaPertParameters(0, 2, 10).Validate().Success);

            // A P90 of 10 below a P10 of 20 is the valid, exceedance-style order; reversing the
            // values yields the "switched" message.
            Assert.True(new NormalParameters.WithPercentiles(0.9, 10, 0.1, 20).Validate().Success);
            Assert.Contains("switched", new NormalParameters.WithPercentiles(0.9, 20, 0.1, 10).Validate().Message);
            Assert.Contains("cannot be equal", new NormalParameters.WithPercentiles(0.5, 10, 0.5, 20).Validate().Message);
            // A percentile of exactly 1.0 is expected to fail, even though the values are ordered.
            Assert.False(new NormalParameters.WithPercentiles(1.0, 10, 0.1, 20).Validate().Success);

            // The expected message shows that the Validator's failure is what Validate reports,
            // for limits that would otherwise pass.
            var limited = new TriangularParameters(1, 2, 3) { Validator = x => x >= 2 ? ValidationResult.Successful : new ValidationResult(false, "too small") };
            Assert.Equal("too small", limited.Validate().Message);

            // SetLimits(0, 10) pulls the wider limits in to 0 and 10 and leaves the likeliest
            // value 2 untouched.
            var copy = new TriangularParameters(-5, 2, 50);
            copy.SetLimits(0, 10);
            Assert.Equal((0d, 2d, 10d), (copy.Minimum, copy.Likeliest, copy.Maximum));
        }

        [Fact]
        public void Factory_builds_distributions_that_pass_through_the_given_percentiles()
        {
            // The cast checks that the factory builds a MathNet LogNormal. These parameters are
            // cumulative: the 0.9 quantile is 200 and the 0.1 quantile is 50.
            var lognormal = (MathNet.Numerics.Distributions.LogNormal)DistributionFactory.Default.CreateDistribution(
                new LognormalParameters.WithPercentiles(0.9, 200, 0.1, 50));
            Assert.Equal(200, lognormal.InverseCumulativeDistribution(0.9), 6);
            Assert.Equal(50, lognormal.InverseCumulativeDistribution(0.1), 6);

            // P90 is the low value: the percentiles are read as exceedance probabilities.
            var uniform = (MathNet.Numerics.Distributions.ContinuousUniform)DistributionFactory.Default.CreateDistribution(
                new UniformParameters.WithPercentiles.P90P10 { Value1 = 2, Value2 = 10 });
            // Exceedance reading: the 2 given for P90 sits at cumulative 0.1 and the 10 given for
            // P10 at 0.9. A uniform on [1, 11] gives 1 + 0.1 × 10 = 2 and 1 + 0.9 × 10 = 10.
            Assert.Equal(1, uniform.LowerBound, 9);
            Assert.Equal(11, uniform.UpperBound, 9);

            var beta = DistributionFactory.Default.CreateDistribution<MathNet.Numerics.Distributions.IContinuousDistribution>(
                new BetaParameters.WithPercentiles(0.1, 0.2, 0.9, 0.6));
            // The inverse CDF is taken through a helper, since the result is typed only as
            // IContinuousDistribution.
            var inverse = InverseCumulativeDistribution.ForDistribution(beta);
            Assert.Equal(0.2, inverse(0.1), 2);
            Assert.Equal(0.6, inverse(0.9), 2);

            // The weights 1, 1, 2 give 3, 1 and 2 the shares 0.25, 0.25 and 0.5. Sorted, the
            // cumulative steps are 1 up to 0.25, 2 up to 0.75 and 3 up to 1.
            var empirical = new Empirical(new EmpiricalParameters
            {
                ProbabilityType = ProbabilityType.Weight,
                ValueInterpolationMethod = InterpolationMethod.Stepwise,
                Values = new[] { 3d, 1d, 2d },
                Probabilities = new[] { 1d, 1d, 2d },
            });
            // Stepwise lookup: 0.2 → 1, 0.3 and 0.7 → 2, 0.8 → 3.
            Assert.Equal(new[] { 1d, 2d, 2d, 3d }, new[] { 0.2, 0.3, 0.7, 0.8 }.Select(empirical.InverseCumulativeDistribution));
            // Mean = 0.25 × 1 + 0.5 × 2 + 0.25 × 3 = 2.
            Assert.Equal(2.0, empirical.Mean, 6);

            // Discrete probabilities of 0.5 + 0.6 = 1.1 do not sum to one, so validation fails.
            Assert.False(new EmpiricalParameters { ProbabilityType = ProbabilityType.DiscreteProbability, Values = new[] { 1d, 2d }, Probabilities = new[] { 0.5, 0.6 } }.Validate().Success);
            // The factory returns null instead of a distribution for invalid input, such as a NaN
            // standard deviation or reversed triangular limits.
            Assert.Null(DistributionFactory.Default.CreateDistribution(new NormalParameters.WithMeanStdDev(0, double.NaN)));
            Assert.Null(DistributionFactory.Default.CreateDistribution(new TriangularParameters(3, 2, 1)));
        }

        // Correlation matrix checks.
        [Theory]
        [InlineData(0.5, true)]
        [InlineData(1.0, false)]
        [InlineData(-1.0, false)]
        public void Two_by_two_correlation_is_consistent_only_strictly_inside_minus_one_to_one(double rho, bool consistent)
        {
            // For two variables the matrix determinant is 1 − rho², which is 0.75 at 0.5 and zero
            // at ±1.
            var correlation = new Correlation("x.A", "x.B", rho);

            Assert.Equal(consistent, correlation.IsInternallyConsistent);
            Assert.Equal(consistent, correlation.Validate().Success);

            // Whatever the rho, ForceConsistency must leave a matrix that passes the check.
            correlation.ForceConsistency();
            Assert.True(correlation.IsInternallyConsistent);
        }

        [Fact]
        public void Larger_correlation_matrices_are_checked_and_forced_consistent()
        {
            var correlation = new Correlation("x.A", "x.B", 0.9);
            correlation.Parameters.Add("x.C", "C");
            // Each pair is plausible alone, but A strongly tied to both B and C forces B and C
            // together, while -0.9 pulls them apart. The determinant is 1 − 3 × 0.81 + 2 × 0.9 ×
            // 0.9 × (−0.9) ≈ −2.89, below zero.
            correlation.CorrelationMatrix = Matrix<double>.Build.DenseOfArray(new[,]
            {
                { 1.0, 0.9, 0.9 },
                { 0.9, 1.0, -0.9 },
                { 0.9, -0.9, 1.0 },
            });
            Assert.False(correlation.IsInternallyConsistent);
            Assert.Contains("not internally consistent", correlation.Validate().Message);

            correlation.ForceConsistency();
            Assert.True(correlation.IsInternallyConsistent);
            // The expected B–C entry, 0.81, equals 0.9 × 0.9, the product of the two links through
            // A.
            Assert.Equal(0.81, correlation.CorrelationMatrix[1, 2], 9);

            // A matrix that does not match the correlated parameters is reported as well.
            correlation.Parameters.RemoveAt(2);
            // With two parameters left against a 3 × 3 matrix, validation reports the size
            // mismatch.
            Assert.Contains("does not match", correlation.Validate().Message);

            var list = new CorrelationList { correlation, new Correlation("x.D", "x.E", 0.3) };
            // The list fails as a whole because its first correlation fails.
            Assert.False(list.Validate().Success);
            var copy = list.Copy();
            Assert.Equal(2, copy.Count);
            // Copy gives new correlation objects, not the same references.
            Assert.NotSame(list[0], copy[0]);
        }

        // Percentiles and statistics.
        [Fact]
        public void Statistics_of_samples_give_percentiles_mean_and_ratio()
        {
            // The reversed order checks that GetStatistics does not depend on input order.
            var samples = Enumerable.Range(1, 101).Select(x => (double)x).Reverse().ToArray();

            var stats = samples.GetStatistics();

            Assert.Equal(1, stats.Minimum);
            Assert.Equal(101, stats.Maximum);
            // For 1..101, P10, P50 and P90 fall on 11, 51 and 91, and the P10/P90 ratio is
            // expected as 91/11, the large value over the small one.
            Assert.Equal(11, stats.P10, 9);
            Assert.Equal(51, stats.P50, 9);
            Assert.Equal(91, stats.P90, 9);
            Assert.Equal(51, stats.Mean, 9);
            Assert.Equal(91d / 11d, stats.P10P90Ratio, 9);
            // An empty array yields the NaN statistics value, compared with the type's equality
            // operator.
            Assert.True(new double[0].GetStatistics() == DistributionStatistics.NaN);
            Assert.True(stats != DistributionStatistics.NaN);
        }

        [Theory]
        [InlineData(ProbitPlottingMethod.Midpoint, new[] { 0.875, 0.625, 0.375, 0.125 })]
        [InlineData(ProbitPlottingMethod.Beveridge, new[] { 1.0, 0.75, 0.5, 0.25 })]
        public void Ranking_trials_gives_exceedance_percentiles(ProbitPlottingMethod method, double[] expected)
        {
            // Each TrialInfo takes its index and value, given unsorted so that ranking must sort
            // them.
            var trials = new TrialInfoList(new[] { 30d, 10d, 40d, 20d }.Select((v, i) => new TrialInfo(i, v)));

            trials.RankByValue(method);

            Assert.Equal(new[] { 10d, 20d, 30d, 40d }, trials.Values);
            // For the k-th smallest of n = 4, Midpoint gives (n − k + 0.5)/n, for example 3.5/4 =
            // 0.875, and Beveridge gives (n − k + 1)/n, for example 1.0. Both are exceedance
            // values that fall as the value rises.
            Assert.Equal(expected, trials.Select(x => x.Percentile));
        }

        [Fact]
        public void Percentile_filters_keep_the_trials_inside_the_range()
        {
            var trials = Enumerable.Range(1, 10).Select(i => new TrialInfo(i, i * 10d)).ToList();

            var byValue = new RangeOfValuesFilter { LowerLimit = 30, UpperLimit = 70 }.Filter(trials);
            // The percentile limits are given high then low, and the expected result is still the
            // values 60 to 80.
            var byPercentile = new RangeOfPercentilesFilter { LowerLimit = 0.5, UpperLimit = 0.2 }.Filter(trials);

            // The value filter expects 30 through 60 from limits 30 to 70, so 70 is not kept.
            Assert.Equal(new[] { 30d, 40d, 50d, 60d }, byValue.Select(x => x.Value));
            Assert.Equal(new[] { 60d, 70d, 80d }, byPercentile.Select(x => x.Value));
        }

        // Exporting result tables to Excel: the exporter writes a table under its headers.
        [Fact]
        public void Excel_export_writes_each_table_on_its_own_sheet()
        {
            var table = new DataTable("Results");
            table.Columns.Add("Zone", typeof(string));
            table.Columns.Add("Volume", typeof(double));
            // The header title in ExtendedProperties replaces the column name in the header cell.
            table.Columns["Volume"].ExtendedProperties[ExcelExporter.EPKey_HeaderTitle] = "Volume (m3)";
            table.Rows.Add("A", 1.5);
            table.Rows.Add("B", 2.5);
            var file = Path.Combine(Path.GetTempPath(), $"MonteCarloTests-{Guid.NewGuid()}.xlsx");

            try
            {
                ExcelExporter.CreateExcelDocument(file, table);

                using var document = SpreadsheetDocument.Open(file, false);
                // Single() asserts that one table gives exactly one sheet, named after the table.
                var sheet = document.WorkbookPart.Workbook.Descendants<Sheet>().Single();
                Assert.Equal("Results", sheet.Name.Value);
                var part = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
                var cells = part.Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value, c => c.InnerText);
                Assert.Equal("Zone", cells["A1"]);
                Assert.Equal("Volume (m3)", cells["B1"]);
                // Row 1 holds the headers, so the second data row, "B" and 2.5, lands on row 3.
                Assert.Equal("B", cells["A3"]);
                Assert.Equal("2.5", cells["B3"]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // Excel export: a workbook that cannot be written is reported to the caller, and a percent
        // format keeps its digit.
        [Fact]
        public void Excel_export_reports_a_workbook_it_could_not_write()
        {
            // Neither the unique folder nor "missing" inside it is created, so the workbook cannot
            // be written.
            var file = Path.Combine(Path.GetTempPath(), $"MonteCarloTests-{Guid.NewGuid()}", "missing", "out.xlsx");
            var table = new DataTable("Results");
            table.Columns.Add("Zone", typeof(string));
            table.Rows.Add("A");
            var sheet = new DataTable("Sheet");
            sheet.Columns.Add("Zone", typeof(string));
            sheet.Rows.Add("B");

            Assert.ThrowsAny<Exception>(() => ExcelExporter.CreateExcelDocument(file, table));
            // The grouped overload places the table at row 1, column 1 and must fail on the same
            // path.
            Assert.ThrowsAny<Exception>(() => ExcelExporter.CreateExcelDocument(file, new MultiTableGroup { Title = "Sheet", Tables = { (sheet, 1, 1) } }));
            // A failed write must not leave a file behind.
            Assert.False(File.Exists(file));

            // The .NET percent formats P0 and P2 map to the spreadsheet formats "0%" and "0.00%",
            // keeping the digit count.
            Assert.Equal("0%", ExcelExporter.ConvertNumberFormat("P0"));
            Assert.Equal("0.00%", ExcelExporter.ConvertNumberFormat("P2"));
        }

        // Trial-data dumps: a zipped dump loads back without touching a file of the same name beside it.
        [Fact]
        public void Zipped_trial_data_dump_loads_back_and_leaves_the_folder_alone()
        {
            var model = new Model { A = 1, B = 2 };
            var storage = new BsonEncodedTrialDataStorage();
            storage.Register(model, x => x.A);
            storage.Reset();
            model.A = 5;
            storage.StoreCurrent();
            // A private folder lets the test put a plain file beside the zip and delete both
            // afterwards.
            var folder = Path.Combine(Path.GetTempPath(), $"MonteCarloTests-{Guid.NewGuid()}");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "trials.json");

            try
            {
                // The AsZip format writes to the given name plus ".zip", which is the path the
                // load uses.
                storage.DumpToDisk(model, file, format: ITrialDataStorageExt.JsonDumpFormat.AsZip);
                // A plain file under the unzipped name is written after the dump, to show that
                // loading neither reads nor overwrites it.
                File.WriteAllText(file, "kept");
                var (loaded, instance, dataStorage, exception) = ITrialDataStorageExt.TryLoadFromDisk<Model>(file + ".zip");

                Assert.True(loaded, exception?.ToString());
                Assert.Equal(5, instance.A);
                // Entry 0 is the Reset state 1, and the one stored trial is 5.
                Assert.Equal(new[] { 1d, 5d }, dataStorage.GetTrialData(instance, x => x.A));
                Assert.Equal("kept", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // Correlations: a pair given against the definition's order keeps each code name on its
        // own path, and a definition that links two groups joins them.
        [Fact]
        public void Correlations_keep_code_names_on_their_paths_and_join_linked_groups()
        {
            // The pair is given as B, A but the definition says A, B; each path must still carry
            // its own code name.
            var reversed = new Correlation("x.B", "x.A", 0.5, new CorrelationDefinition("A", "B"));
            Assert.Equal(new[] { ("x.A", "A"), ("x.B", "B") }, reversed.Parameters.Select(p => ((string)p.DataPath, p.CodeName)));

            // The chain A–B, B–E, E–C, C–D links all four definitions, so they merge into one
            // correlation over A to E.
            var correlations = CorrelationList.FromDefinitions(new[]
            {
                new CorrelationDefinition("A", "B", defaultRho: 0.5),
                new CorrelationDefinition("C", "D", defaultRho: 0.4),
                new CorrelationDefinition("E", "C", defaultRho: 0.3),
                new CorrelationDefinition("B", "E", defaultRho: 0.2),
            });

            var joined = Assert.Single(correlations);
            var codes = joined.Parameters.Select(p => p.CodeName).ToList();
            // The code order in the merged group is not fixed, so it is sorted before comparing
            // and matrix indices are looked up by code.
            Assert.Equal(new[] { "A", "B", "C", "D", "E" }, codes.OrderBy(x => x));
            Assert.Equal(4, joined.Definitions.Count);
            // Each definition's default rho is placed at its own pair, here E–C at 0.3 and C–D at
            // 0.4.
            Assert.Equal(0.3, joined.CorrelationMatrix[codes.IndexOf("E"), codes.IndexOf("C")], 9);
            Assert.Equal(0.4, joined.CorrelationMatrix[codes.IndexOf("C"), codes.IndexOf("D")], 9);
        }

        // Distributions on a range other than 0..1 report density and spread on that range, and
        // statistics with a unit converter give every value in converted units.
        [Fact]
        public void Scaled_distributions_and_converted_statistics_stay_in_the_same_units()
        {
            static (double stdDev, double area) spreadAndArea(MathNet.Numerics.Distributions.IContinuousDistribution d, double min, double max)
            {
                const int n = 20000;
                var inverse = InverseCumulativeDistribution.ForDistribution(d);
                var quantiles = Enumerable.Range(0, n).Select(i => inverse((i + 0.5) / n)).ToArray();
                var step = (max - min) / n;
                var area = Enumerable.Range(0, n).Sum(i => d.Density(min + (i + 0.5) * step)) * step;
                return (Statistics.PopulationStandardDeviation(quantiles), area);
            }

            var pert = new BetaPert(0, 10, 2);
            // For a Pert on 0..10 with likeliest 2, the mean is (0 + 4 × 2 + 10)/6 = 3. The
            // expected standard deviation is 10/6, so the variance is 100/36.
            Assert.Equal(10d / 6d, pert.StdDev, 6);
            Assert.Equal(100d / 36d, pert.Variance, 6);
            var (pertStdDev, pertArea) = spreadAndArea(pert, 0, 10);
            Assert.Equal(pertStdDev, pert.StdDev, 2);
            Assert.Equal(1, pertArea, 2);
            // DensityLn must equal the log of Density at the same point.
            Assert.Equal(Math.Log(pert.Density(3)), pert.DensityLn(3), 9);

            // A Beta fitted to P10 = −10 and P90 = 30 must be rescaled off 0..1; its density and
            // spread are checked over its own Minimum..Maximum.
            var beta = Beta.WithPercentiles(0.1, -10, 0.9, 30);
            Assert.Equal(-10, beta.InverseCumulativeDistribution(0.1), 0);
            Assert.Equal(30, beta.InverseCumulativeDistribution(0.9), 0);
            var (betaStdDev, betaArea) = spreadAndArea(beta, beta.Minimum, beta.Maximum);
            Assert.Equal(betaStdDev, beta.StdDev, 1);
            Assert.Equal(1, betaArea, 2);
            Assert.Equal(Math.Log(beta.Density(10)), beta.DensityLn(10), 9);

            var samples = Enumerable.Range(1, 100).Select(x => (double)x).ToArray();
            // The converter multiplies by 10, so the mean of 1..100, 50.5, is reported as 505;
            // ClippedMean matches it here.
            var stats = samples.GetStatistics(x => x * 10);
            Assert.Equal(505, stats.Mean, 9);
            Assert.Equal(505, stats.ClippedMean, 9);
            Assert.InRange(stats.PMean, 0.45, 0.55);
            // The float overload must give the same converted results within 3 decimals.
            var floatStats = samples.Select(x => (float)x).ToArray().GetStatistics(x => x * 10);
            Assert.Equal(505, floatStats.ClippedMean, 3);
            Assert.InRange(floatStats.PMean, 0.45, 0.55);
        }

        // Distribution inputs: a normal truncated by resampling is built by the factory, and a
        // copied preset keeps its type and key.
        [Fact]
        public void Factory_builds_truncated_inputs_and_presets_copy_as_themselves()
        {
            // The resampling wrapper keeps the normal's draws inside 8..12, and the seeded
            // generator feeds its samples.
            var truncated = DistributionFactory.Default.CreateDistribution<MathNet.Numerics.Distributions.IContinuousDistribution>(
                new ResamplingDistributionParameters<NormalParameters.WithMeanStdDev>(8, 12, new NormalParameters.WithMeanStdDev(10, 2)),
                new MersenneTwister(3));

            Assert.NotNull(truncated);
            Assert.All(Enumerable.Range(0, 500).Select(_ => truncated.Sample()), x => Assert.InRange(x, 8d, 12d));

            // Both presets are held as the interface, so Copy is called through it; the copy must
            // keep its concrete preset type and its key.
            IDistributionParameters p99p01 = new UniformParameters.WithPercentiles.P99P01(0.99, 2, 0.01, 10);
            IDistributionParameters p90p10 = new UniformParameters.WithPercentiles.P90P10(0.9, 2, 0.1, 10);
            Assert.Equal(UniformParameters.WithPercentiles.P99P01.Key, Assert.IsType<UniformParameters.WithPercentiles.P99P01>(p99p01.Copy()).VirtualType);
            Assert.Equal(UniformParameters.WithPercentiles.P90P10.Key, Assert.IsType<UniformParameters.WithPercentiles.P90P10>(p90p10.Copy()).VirtualType);
        }
    }
}
