/*
 * Static helpers for the WPF volumetrics screens: string cleanup for filenames and table names,
 * word wrapping, reflection lookup of dotted property paths, colour averaging, and data templates
 * built from XAML text. SetOilPropPercentiles turns a zone's oil-proportion input into percentile,
 * mean and P10/P90 values. That input is either a single value or 10,000 samples drawn from a
 * distribution, and the results go into the rock-volume object that matches the zone's evaluation
 * method. WhenMCIdle and Is_MC_Running read the shared Monte Carlo engine on ZenmeTixApp at the
 * moment they run. SaveUIElementAsPng renders a control to a PNG file under a Screenshots folder
 * in the current directory.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.MonteCarlo.Distributions;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Wpf.Helpers;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using ZenmeTix.Wpf;
using Volume = ZenmeTix.Volumetrics.Models.Volume;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class VolumetricsUiHelpers
    {
        /// <summary>
        /// Replaces each of the nine listed characters with an underscore, then cuts the result to
        /// 257 characters; for example "a:b?c" becomes "a_b_c". A null filename throws on the first
        /// Replace.
        /// </summary>
        public static string SanitizeStringForFilename(string filename)
        {
            int maxStringLength = 257;

            List<char> invalidChars = new List<char>() { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };

            foreach (char invalidChar in invalidChars)
            {
                // Replace returns a new string, so the result has to be assigned back or the
                // change is lost.
                filename = filename.Replace(invalidChar, '_');
            }

            // Truncate the file name if it's too long.
            if (filename.Length > maxStringLength)
            {
                filename = filename.Substring(0, maxStringLength);
            }

            return filename;
        }

        /// <summary>
        /// Wrap a string at or around the index 'size'
        /// </summary>
        /// <param name="v"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string Wrap(string v, int size)
        {
            // Leading spaces are trimmed because each recursive call receives text that starts
            // with the space the split was made at. Trace for ("hello world foo", 8): the last
            // space at or before index 8 is at 5, giving "hello" plus " \n" plus Wrap(" world
            // foo", 8). That call trims to "world foo", splits at 5 again, and ends with "foo".
            // The result is "hello \nworld \nfoo".
            v = v.TrimStart();
            if (v.Length <= size) return v;
            var i = v.LastIndexOf(' ', size);
            // When the first size+1 characters hold no space, the text is cut hard at size; for
            // example ("abcdefghij", 4) gives "abcd \nefgh \nij".
            if (-1 == i) i = Math.Min(v.Length, size);
            return $"{v.Substring(0, i)}{((i >= v.Length) ? "" : " \n" + Wrap(v.Substring(i), size))}";
        }


        /// <summary>
        /// Falls back to "Zone" when the zone or its name is null; a zone named "A" with "Porosity"
        /// gives "A : Porosity".
        /// </summary>
        public static string ZoneCardTitle(
            IZone zone, string partialTitle) =>
            (zone?.Name ?? "Zone") + " : " + partialTitle;

        /// <summary>
        /// Re-applies the display mode on every CalendarOpened event, so the picker opens in that
        /// mode each time. Disposing the returned subscription stops this behaviour.
        /// </summary>
        public static IDisposable WithCalendarMode(this DatePicker datePicker, System.Windows.Controls.CalendarMode mode = System.Windows.Controls.CalendarMode.Decade) =>
            // decade mode support
            datePicker.Events().CalendarOpened.Subscribe(evt =>
            {
                // If the template has no PART_Popup, or the popup child is not a Calendar, the
                // event does nothing.
                var popup = datePicker.Template.FindName("PART_Popup", datePicker) as Popup;
                if (popup != null && popup.Child is Calendar)
                {
                    var calendar = (Calendar)popup.Child;
                    calendar.DisplayMode = mode;
                }
            });


        /// <summary>
        /// Walks a dotted property path by reflection. For example,
        /// "Volume.NetRockVolume.OilPropP50" reads Volume, then NetRockVolume from that result,
        /// then OilPropP50. A segment written as "Name[i]" returns element i of the enumerable
        /// property Name. A missing property or a null along the way yields null.
        /// </summary>
        public static object GetPropertyValue(this object T, string PropName)
        {
            // see https://stackoverflow.com/questions/2332082/get-properties-value-from-string-using-reflection
            var props = PropName.Split('.');

            if (props.Length == 1)
            {
                // handle references to the collection objects in DataPointSetToPlot
                if (PropName.Contains("[") && PropName.Contains("]"))
                {
                    // Splitting "Items[2]" on both brackets gives "Items", "2" and an empty
                    // string, so element 0 names the collection and element 1 holds the index
                    // text. An index outside the collection throws here, because this branch sits
                    // outside the try.
                    var intsAndTheDataSet = PropName.Split('[', ']');
                    int cIndex = intsAndTheDataSet[1].ToInt(int.MinValue);
                    // The enumerable is copied into an array so it can be indexed by position.
                    var objects = ((System.Collections.IEnumerable)T.GetType().GetProperty(intsAndTheDataSet[0]).GetValue(T)).Cast<Object>().ToArray();
                    var val = objects[cIndex] ?? null;

                    return val;
                }

                // try catch because a lot
                try
                {
                    // For an unknown name GetProperty returns null and the GetValue call then
                    // throws. The catch turns that, and any exception from the getter, into a null
                    // result.
                    var val = T.GetType().GetProperty(PropName).GetValue(T, null);
                    return val;
                }
                catch 
                {
                    return null;
                }
            }

            // A path with several segments skips the try, so a missing step is detected by the
            // null check on info rather than by an exception.
            for (int i = 0; i < props.Count(); i++)
            {
                // A null value partway along the path ends the walk with null instead of throwing
                // on GetType.
                if (T == null)
                {
                    return null;
                }

                // handle references to the collection objects in DataPointSetToPlot
                if (props[i].Contains("[") && props[i].Contains("]") && i == props.Count() - 1)
                {
                    var intsAndTheDataSet = props[i].Split('[', ']');
                    int cIndex = intsAndTheDataSet[1].ToInt(int.MinValue);
                    var objects = ((System.Collections.IEnumerable)T.GetType().GetProperty(intsAndTheDataSet[0]).GetValue(T)).Cast<Object>().ToArray();
                    var val = objects[cIndex] ?? null;

                    return val;
                }

                Type type = T.GetType();
                PropertyInfo info = type.GetProperty(props[i]);
                if (info == null)
                {
                    return null;
                }

                // The walk moves one level deeper, so the next segment is looked up on this value.
                T = info.GetValue(T, null);
            }

            return T;
        }


        /// <summary>
        /// Computes oil-proportion statistics for a zone and stores them on the rock-volume object
        /// chosen by its evaluation method. Without an enabled distribution, every percentile and
        /// the mean equal the single stored sample, and the ratio is 1. With one, they come from
        /// 10,000 random samples. A null zone, a failed distribution, or an evaluation method
        /// matching none of the flags leaves the zone unchanged.
        /// </summary>
        public static void SetOilPropPercentiles(IZone zone, IDistributionMapping dist = null)
        {
            if (zone is null) return;

            // check to see if inline or distribution is enabled
            bool isAreaThickness = zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AreaXNet;
            bool isAreaXNetPay = zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.NetRockVolume;
            // AreaXNet sets isAreaThickness, NetRockVolume sets isAreaXNetPay, and the three AvD
            // methods set isVolumetric. At most one flag is true, so at most one of the write-back
            // blocks below runs.
            bool isVolumetric = zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopDepth ||
                                  zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDTopAndBaseDepth ||
                                  zone.Volume.RockVolumeEvaluationMethod == Volume.VolumeEvaluationMethod.AvDGRV;

            // handle oil and gas only to start at 0% or 100% likelihood
            double dP99, dP90, dP50, dP10, dP01, dAv, dP10P90;

            if (Products.IsPrimaryOilOnly(zone.ProductIdentification.Products))
            {
                dP99 = dP90 = dP50 = dP10 = dP01 = dAv = 1.0;
                dP10P90 = 1.0;
            }
            if (Products.IsPrimaryGasOnly(zone.ProductIdentification.Products))
            {
                dP99 = dP90 = dP50 = dP10 = dP01 = dAv = 0.0;
                dP10P90 = 0.0;
            }

            // if there is no distribution or it is not enabled
            if (dist is null || !dist.IsEnabled)
            {
                // pass along the single value into the calculations directly
                double singleOilPct = isVolumetric ?  zone.Volume.AvDRockVolume.OilProportionPercentSample :
                                      isAreaThickness ? zone.Volume.AreaXNetPayRockVolume.OilProportionPercentSample : 
                                      isAreaXNetPay ? zone.Volume.NetRockVolume.OilProportionPercentSample
                                                    : 0.0;

                // With a single input value there is no spread, so every percentile and the mean
                // take the same value and the P10/P90 ratio is set to 1.0. When no flag matched,
                // that value is 0.0.
                dP99 = singleOilPct;
                dP90 = singleOilPct;
                dP50 = singleOilPct;
                dP10 = singleOilPct;
                dP01 = singleOilPct;
                dAv = singleOilPct;
                dP10P90 = 1.0;
            }
            else
            {
                // based on which source rock is active, get the Distribution, create it, take the values, and calculate
                IDistributionParameters lDistributionParameters = null;

                // The parameters of the enabled distribution are what the factory uses to build
                // it.
                lDistributionParameters = dist.Parameters;

                // the icdf() function in this distribution only supports up to 10k at once
                const int CNST_ARRAY_SIZE = 10000; // MUST NOT EXCEED 10k!
                // The factory comes from the application-wide Monte Carlo instance, so this call
                // depends on ZenmeTixApp.CurrentMonteCarlo being set up.
                var distFactory = ZenmeTixApp.CurrentMonteCarlo.DistributionFactory;

                MathNet.Numerics.Distributions.IContinuousDistribution lDistribution;

                // Any exception while creating, casting or sampling the distribution, including an
                // InvalidCastException when the factory returns a non-continuous type, ends the
                // method with nothing written to the zone.
                try
                {
                    // create the distribution using pseudorandom seed
                    lDistribution = (MathNet.Numerics.Distributions.IContinuousDistribution)distFactory.CreateDistribution(
                        lDistributionParameters, ZenmeTixApp.Random);

                    // A null distribution also leaves the zone unchanged.
                    if (lDistribution is null)
                    {
                        return;
                    }

                    // get an array of 10k swamples
                    double[] arraySample = new double[CNST_ARRAY_SIZE];
                    // Samples are drawn with the shared ZenmeTixApp.Random, so two calls on the
                    // same distribution can give slightly different percentiles.
                    lDistribution.Samples(arraySample);

                    // get the quantile values that fit the typical percentile measures. P99 = 0.01 quantile, P01 = 0.99 quantile.
                    // NOTE: P99 is 99% likelihood that the value is at least this much. P01 is opposite. Look at redux tabulation
                    // for the Volumetrics discrete dataset to verify this relationship. It can be confusing.
                    dP99 = MathNet.Numerics.Statistics.ArrayStatistics.QuantileCustomInplace(arraySample, 0.01, MathNet.Numerics.Statistics.QuantileDefinition.R7);
                    // QuantileCustomInplace sorts the array in place. R7 uses position h = (N-1)p
                    // + 1: for N = 10000 and p = 0.10, h = 1000.9, which lies 0.9 of the way from
                    // the 1000th to the 1001st sorted sample.
                    dP90 = MathNet.Numerics.Statistics.ArrayStatistics.QuantileCustomInplace(arraySample, 0.10, MathNet.Numerics.Statistics.QuantileDefinition.R7);
                    dP50 = MathNet.Numerics.Statistics.ArrayStatistics.QuantileCustomInplace(arraySample, 0.50, MathNet.Numerics.Statistics.QuantileDefinition.R7);
                    dP10 = MathNet.Numerics.Statistics.ArrayStatistics.QuantileCustomInplace(arraySample, 0.90, MathNet.Numerics.Statistics.QuantileDefinition.R7);
                    dP01 = MathNet.Numerics.Statistics.ArrayStatistics.QuantileCustomInplace(arraySample, 0.99, MathNet.Numerics.Statistics.QuantileDefinition.R7); ;
                    // Sorting does not affect the mean. The ratio computed next divides in double
                    // arithmetic, so a P90 of 0 gives infinity, or NaN when P10 is also 0.
                    dAv = arraySample.Average();

                    // with these percents, get the P10/P90 ratio for risking the zone against its peers
                    dP10P90 = dP10 / dP90;
                }
                catch
                {
                    // A failure here returns before any of the zone's stored percentiles are
                    // changed.
                    return;
                }
            }

            // pass on the values to the UI in their function-specific "Percentile" buckets. Careful handing volumetric, since it switches
            // between areaxpay and volumetrics when IOIP is updated.
            if (isAreaXNetPay)
            {
                // All seven values are written together, so the UI never shows percentiles from
                // one run mixed with a ratio from another.
                zone.Volume.NetRockVolume.OilPropP01 = dP01;
                zone.Volume.NetRockVolume.OilPropP10 = dP10;
                zone.Volume.NetRockVolume.OilPropP50 = dP50;
                zone.Volume.NetRockVolume.OilPropP90 = dP90;
                zone.Volume.NetRockVolume.OilPropP99 = dP99;
                zone.Volume.NetRockVolume.OilPropMean = dAv;
                zone.Volume.NetRockVolume.OilPropP10P90Ratio = dP10P90;
            }
            if (isAreaThickness)
            {
                // Area-times-net-pay input stores its results on AreaXNetPayRockVolume.
                zone.Volume.AreaXNetPayRockVolume.OilPropP01 = dP01;
                zone.Volume.AreaXNetPayRockVolume.OilPropP10 = dP10;
                zone.Volume.AreaXNetPayRockVolume.OilPropP50 = dP50;
                zone.Volume.AreaXNetPayRockVolume.OilPropP90 = dP90;
                zone.Volume.AreaXNetPayRockVolume.OilPropP99 = dP99;
                zone.Volume.AreaXNetPayRockVolume.OilPropMean = dAv;
                zone.Volume.AreaXNetPayRockVolume.OilPropP10P90Ratio = dP10P90;
            }
            if (isVolumetric)
            {
                // Each of the three AvD methods stores its results on AvDRockVolume.
                zone.Volume.AvDRockVolume.OilPropP01 = dP01;
                zone.Volume.AvDRockVolume.OilPropP10 = dP10;
                zone.Volume.AvDRockVolume.OilPropP50 = dP50;
                zone.Volume.AvDRockVolume.OilPropP90 = dP90;
                zone.Volume.AvDRockVolume.OilPropP99 = dP99;
                zone.Volume.AvDRockVolume.OilPropMean = dAv;
                zone.Volume.AvDRockVolume.OilPropP10P90Ratio = dP10P90;
            }
        }

        /// <summary>
        /// The idle check runs once, when this method is called, not for each item. An idle engine
        /// passes the source through unchanged; otherwise the caller gets an empty observable that
        /// completes at once, even if the engine becomes idle later.
        /// </summary>
        public static IObservable<T> WhenMCIdle<T>(
            this IObservable<T> observable)
        {
            var engine = ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine;
            // Idle means the current event is neither BeginSimulation nor Paused and the engine
            // reports that it is not running.
            var mcIsIdle = engine.CurrentState.Event != ZenmeTix.MonteCarlo.SimulationEvents.BeginSimulation
                && engine.CurrentState.Event != ZenmeTix.MonteCarlo.SimulationEvents.Paused
                && !engine.CurrentState.IsRunning;

            if (mcIsIdle)
            {
                return observable;
            }

            return System.Reactive.Linq.Observable.Empty<T>();
        }

        /// <summary>
        /// This is the exact negation of the idle test in WhenMCIdle, and it re-reads the engine
        /// state on every get.
        /// </summary>
        public static bool Is_MC_Running
        {
            get
            {
                var sim = ZenmeTixApp.CurrentMonteCarlo.Simulator.Engine;
                var notSimulating = sim.CurrentState.Event != ZenmeTix.MonteCarlo.SimulationEvents.BeginSimulation;
                var notPaused = sim.CurrentState.Event != ZenmeTix.MonteCarlo.SimulationEvents.Paused;

                // Running from the start of a run through its trials, and while it is paused;
                // only an engine at rest (before a run, or after it has ended) is not running.
                if (notSimulating && notPaused && !sim.CurrentState.IsRunning)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Averages the RGB channels of the given colours, shifts each channel by offset, and
        /// returns "#RRGGBB". Example: "#FF0000" and "#0000FF" average to 127.5, 0, 127.5, which
        /// truncate to 127, 0, 127; an offset of 20 gives 147, 20, 147, or "#931493".
        /// </summary>
        public static string CombineHexColors(List<string> hexColors, int offset)
        {
            // https://stackoverflow.com/questions/6615002/given-an-rgb-value-how-do-i-create-a-tint-or-shade
            var colors = new List<System.Drawing.Color>();

            foreach (string hexColor in hexColors)
            {
                // ColorTranslator.FromHtml reads "#RRGGBB" text and also HTML colour names; text
                // it cannot read throws.
                colors.Add(ColorTranslator.FromHtml(hexColor));
            }

            float rArgb, gArgb, bArgb = 0.0F;
            rArgb = gArgb = bArgb = 0.0F;

            foreach (System.Drawing.Color color in colors)
            {
                // Each channel byte is added to a float running total.
                rArgb += float.Parse(color.R.ToString());
                gArgb += float.Parse(color.G.ToString());
                bArgb += float.Parse(color.B.ToString());
            }

            // Dividing by the count gives the mean per channel, and the int casts below then
            // truncate it, so 127.5 becomes 127.
            rArgb /= colors.Count;
            gArgb /= colors.Count;
            bArgb /= colors.Count;

            int r, g, b = 255;
            try
            {
                r = (int)rArgb;
                g = (int)gArgb;
                b = (int)bArgb;
            }
            catch
            {
                r = 255;
                g = 255;
                b = 255;
            }

            // Averages of byte values already lie between 0 and 255, so these guards only matter
            // if a channel is outside that range.
            if (r < 0 || r > 255) r = 255;
            if (g < 0 || g > 255) g = 255;
            if (b < 0 || b > 255) b = 255;

            r += offset;
            g += offset;
            b += offset;

            // A channel pushed out of range wraps by 255, not 256: 250 + 10 = 260 becomes 5, and 5
            // - 10 = -5 becomes 250.
            if (r > 255) { r -= 255; }
            if (g > 255) { g -= 255; }
            if (b > 255) { b -= 255; }
            if (r < 0) { r += 255; }
            if (g < 0) { g += 255; }
            if (b < 0) { b += 255; }

            // Only R, G and B are read back, so the alpha value of 1 never reaches the returned
            // string.
            var newColor = System.Drawing.Color.FromArgb(1, r, g, b);  // alpha chanel for visual use only
            // "X2" writes each channel as two uppercase hex digits, so 5 becomes "05".
            var text =  "#" + newColor.R.ToString("X2") + newColor.G.ToString("X2") + newColor.B.ToString("X2");
            return text;
        }

        /// <summary>
        /// Replaces each of the eight listed characters with '|' and cuts the name to 30
        /// characters; for example "Zone A: P10/P90" becomes "Zone A| P10|P90". A null name throws.
        /// </summary>
        public static string GetSanitizedTableName(string name)
        {
            // MS Access SQL Rules: \ / * ? < > | : [ ] are all reserved
            // SciChart charting rules: ' is also reserved
            // This function sanitizes the string being passed for any invalid characters that might appear in charting
            var invalidChars = new char[] { '\\', ':', '/', '?', '*', '[', ']', '\'' };

            foreach (char invalidChar in invalidChars)
            {
                if (name.Contains(invalidChar))
                    name = name.Replace(invalidChar.ToString(), "|");  // vertical slash is the visual representation of OR
            }

            // Truncate the table name if it's too long. 30 is the maximum table name length.
            if (name.Length > 30)
            {
                name = name.Substring(0, 30);
            }

            return name;
        }

        /// <summary>
        /// Renders the control to a PNG file. The Screenshots folder is created under the current
        /// directory if needed. Without a fileName the user chooses one in a save dialog, and
        /// cancelling returns without writing anything.
        /// </summary>
        public static void SaveUIElementAsPng(UserControl userControl, string fileName = null)
        {
            string workingDirectory = Directory.GetCurrentDirectory();

            if (!Directory.Exists(Path.Combine(workingDirectory, "Screenshots")))
            {
                Directory.CreateDirectory(Path.Combine(workingDirectory, "Screenshots"));
            }

            workingDirectory = Path.Combine(workingDirectory, "Screenshots");

            if (fileName is null)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = workingDirectory; // output dir can exist and user can still supply an absolute path
                sfd.FileName = "Screenshot";
                sfd.DefaultExt = ".png";
                sfd.Filter = "PNG files (.png)|*.png";

                bool? result = sfd.ShowDialog();
                if (result == true)
                {
                    fileName = sfd.FileName;
                }
                else
                {
                    return;
                }
            }

            // The extension check ignores case, so "Shot.PNG" is kept as it is and "Shot" becomes
            // "Shot.png".
            if (!fileName.ToLower().EndsWith(".png"))
                fileName += ".png";

            // The bitmap size is the control's actual size truncated to whole pixels at 96 DPI, so
            // the control must already be laid out with a nonzero size.
            var bitMap = new RenderTargetBitmap((int)userControl.ActualWidth, (int)userControl.ActualHeight, 96d, 96d, PixelFormats.Pbgra32);
            bitMap.Render(userControl);

            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bitMap));

            {
                // Path.Combine returns fileName alone when it is rooted, so an absolute path from
                // the dialog is used as given and a relative name lands under Screenshots.
                var fullOutputPath = Path.Combine(workingDirectory, fileName);
                // File.Create overwrites an existing file of the same name.
                using (Stream fs = File.Create(fullOutputPath))
                {
                    pngEncoder.Save(fs);
                }
                try
                {
                    // The shell opens the saved PNG in the default viewer; any failure to open it
                    // is ignored because the file has already been written.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fullOutputPath) { UseShellExecute = true });
                }
                catch
                {
                    // who cares - the user can finde the screenshot
                }

            }
        }


        /// <summary>
        /// Builds a cell template whose background is the given colour at the given opacity, with
        /// the bound value centred as text. BrushConverter accepts colour names or hex text, and
        /// brush.ToString() writes the colour back as "#AARRGGBB" for use in the XAML.
        /// </summary>
        public static DataTemplate CreateCellContentTemplate(string color, double opacity)
        {
            // https://stackoverflow.com/questions/26847643/xamlreader-parse-throws-not-implemented-exception
            // https://stackoverflow.com/questions/3748128/wpf-bindings-in-an-application-resource-datatemplate
            var brushConverter = new BrushConverter();
            var brush = (SolidColorBrush)brushConverter.ConvertFrom(color);

            string brushText = brush.ToString();
            // The invariant culture guarantees '.' as the decimal separator, which the XAML parser
            // needs; one decimal place is kept, so 0.33 becomes "0.3".
            string opacityText = opacity.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);

            // The doubled braces in the interpolated string produce a literal {Binding}, so each
            // cell shows its own data item.
            StringReader stringReader = new StringReader(
                $@"<DataTemplate 
                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                        <Grid> 
                            <Grid.Background> 
                                <SolidColorBrush Color= ""{brushText}"" Opacity=""{opacityText}""/>
                            </Grid.Background>
                            <TextBlock Text =""{{Binding}}"" Padding=""10"" VerticalAlignment=""Center"" HorizontalAlignment=""Center""/>
                        </Grid>
                </DataTemplate>");

            var xmlReader = XmlReader.Create(stringReader);

            // The "as" cast yields null if the parsed XAML root is not a DataTemplate; invalid
            // XAML throws instead.
            DataTemplate template = XamlReader.Load(xmlReader) as DataTemplate;


            return template;
        }

        /// <summary>
        /// Builds a title template with the given colour as a fully opaque background. The text
        /// uses the colour that GetContrastingColor returns for that background.
        /// </summary>
        public static DataTemplate CreateTitleContentTemplate(string color)
        {
            var brushConverter = new BrushConverter();
            var brush = (SolidColorBrush)brushConverter.ConvertFrom(color);

            string brushText = brush.ToString();
            // The normalised "#AARRGGBB" text is converted back into a brush so its Color value
            // can be passed to GetContrastingColor.
            var backBrush = (SolidColorBrush)brushConverter.ConvertFrom(brushText);
            var contrastingColor = backBrush.Color.GetContrastingColor().ToString();

            StringReader stringReader = new StringReader(
                $@"<DataTemplate 
                    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""> 
                        <Grid> 
                            <Grid.Background> 
                                <SolidColorBrush Color= ""{brushText}"" Opacity=""1""/>
                            </Grid.Background>
                            <TextBlock Text =""{{Binding}}"" Padding=""10"" TextAlignment = ""Center"" VerticalAlignment=""Center"" HorizontalAlignment=""Center"" Foreground=""{contrastingColor}""/>
                        </Grid>
                </DataTemplate>");

            var xmlReader = XmlReader.Create(stringReader);

            DataTemplate template = XamlReader.Load(xmlReader) as DataTemplate;


            return template;
        }
    }
}
