using System;

using OxyPlot.Series;

namespace ZenmeTix.Wpf.Charting
{
    public class TornadoBarItem : BarItem
    {
        /// <summary>
        /// Gets or sets the Pvalue of the bar.
        /// </summary>
        /// <value>The Pvalue.</value>
        public double Pvalue { get; set; }

        public double OppositePvalue { get; set; }

        public double IsHighSide { get; set; }

        public double Delta { get; set; }

        public bool IsParent { get; set; } = false;

        public double P10P90ratio { get; set; }

        public string Discription { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Gets the absolute Pvalue of the bar.
        /// </summary>
        /// <value>The absolute Pvalue.</value>
        public double AbsolutePValue
        {
            // Magnitude only, so a negative Pvalue is ranked by its size alone.
            get => Math.Abs(Pvalue);
        }

        /// <summary>
        /// Gets the absolute opposite Pvalue of the bar.
        /// </summary>
        /// <value>The absolute opposite Pvalue.</value>
        public double AbsoluteOppositePValue
        {
            get => Math.Abs(OppositePvalue);
        }

        /// <summary>
        /// The low case is labelled P90 and the high case P10, so a low value is the one exceeded
        /// with 90% probability.
        /// </summary>
        public string PLowValueString => "P90";
        public string PHighValueString => "P10";
    }
}
