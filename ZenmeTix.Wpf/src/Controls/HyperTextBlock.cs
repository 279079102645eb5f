/*
 * Shows a small subset of HTML as formatted text in a TextBlock. Setting the HTML property
 * replaces the block's inlines with Runs produced by HTML_2_Inlines_Converter, which parses the
 * string with HtmlAgilityPack and walks the node tree. One mutable Run carries the current styling
 * down the tree. The b, i, u, sup, sub and font elements change it, each text node is emitted as a
 * styled copy, and the styling is reset when an element closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using HtmlAgilityPack;

namespace ZenmeTix.Wpf.Controls
{
    public class HyperTextBlock : TextBlock
    {
        /// <summary>
        /// Typed as object so any bound value works; the value's ToString is what gets parsed. The
        /// default empty string raises no change callback, so nothing is built until a value is
        /// set.
        /// </summary>
        public static readonly DependencyProperty HTMLProperty =
            DependencyProperty.Register(name: nameof(HTML),
                                        propertyType: typeof(object),
                                        ownerType: typeof(HyperTextBlock),
                                        typeMetadata: new PropertyMetadata("", OnHTMLChanged));

        /// <summary>
        /// Inlines are rebuilt whenever the property value changes, whether set through this
        /// setter, a binding or a style.
        /// </summary>
        public object HTML
        {
            get => GetValue(HTMLProperty);

            set => SetValue(HTMLProperty, value);
        }

        private static void OnHTMLChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (HyperTextBlock)d;
            // Cleared first so each new value fully replaces the previous text.
            block.Inlines.Clear();
            block.Inlines.AddRange(HTML_2_Inlines_Converter.Convert(e.NewValue.ToString()));
        }
    }

    public static class HTML_2_Inlines_Converter
    {
        /// <summary>
        /// Example: "&lt;b&gt;a&lt;i&gt;b&lt;/i&gt;&lt;/b&gt;c" gives three Runs: bold "a", bold
        /// italic "b" and plain "c". Each top-level node starts with a fresh Run, so styling never
        /// carries over between top-level nodes.
        /// </summary>
        public static List<Run> Convert(string htmlStr)
        {
            var list = new List<Run>();
            var doc = new HtmlDocument();

            doc.LoadHtml(htmlStr);
            // Top-level text becomes a plain Run. Elements are walked with one shared Run, whose
            // styling is restored when each element closes.
            foreach (var node in doc.DocumentNode.ChildNodes.ToList())
            {
                var run = new Run();
                // An element without children adds its inner text; a top-level <br> adds a newline.
                if (!node.HasChildNodes)
                {
                    run.Text = node.Name == "br" ? Environment.NewLine : node.InnerText;
                    list.Add(run);
                }
                else
                {
                    HandleNode(node, run, list);
                }
            }
            return list;
        }

        private static void HandleNode(HtmlNode node, Run run, List<Run> lines)
        {
            // A copy of the style on entry. RestoreStyle puts it back after the children, so an
            // element's styling reaches only its own subtree.
            var saved = CopyRun(run);
            if (node.Name == "#text")
            {
                run.Text += node.InnerText;
                // Emits a detached copy, so later style changes on the shared Run don't alter Runs
                // already in the list. Clearing Text afterwards keeps this text from repeating in
                // the next copy.
                lines.Add(CopyRun(run));
                run.Text = "";
            }
            else
            {
                if (node.Name == "br")
                {
                    // A <br> is appended to the shared Run's text, so the newline shows up at the
                    // start of the next text node's copy, since text nodes append to it.
                    run.Text += Environment.NewLine;
                }
                // Styles set here are reset once the element's children have been handled.
                if (node.Name == "i")
                {
                    run.FontStyle = FontStyles.Italic;
                }
                if (node.Name == "b")
                {
                    run.FontWeight = FontWeights.Bold;
                }
                if (node.Name == "u")
                {
                    run.TextDecorations = TextDecorations.Underline;
                }
                if (node.Name == "sup")
                {
                    run.BaselineAlignment = BaselineAlignment.Superscript;
                }
                if (node.Name == "sub")
                {
                    run.BaselineAlignment = BaselineAlignment.Subscript;
                }
                // Only the color, size and face attributes are acted on. Values that fail to
                // convert are dropped silently, leaving the current setting in place.
                if (node.Name == "font" && node.Attributes.Count > 0)
                {
                    foreach (var fAttribute in node.Attributes)
                    {
                        if (fAttribute.Name == "color")
                        {
                            try
                            {
                                // ColorConverter accepts named colors and hex forms such as
                                // #FF0000.
                                var color = System.Windows.Media.ColorConverter.ConvertFromString(fAttribute.Value);
                                if (color != null)
                                {
                                    run.Foreground = new SolidColorBrush((System.Windows.Media.Color)color);
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (fAttribute.Name == "size")
                        {
                            try
                            {
                                // Parsed with the current culture; a size that isn't a number
                                // leaves the font size unchanged.
                                if (double.TryParse(fAttribute.Value, out double size))
                                {
                                    run.FontSize = size;
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (fAttribute.Name == "face")
                        {
                            try
                            {
                                run.FontFamily = new FontFamily(fAttribute.Value);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // Children use the same Run, so nested elements add to the styling set above.
            if (node.HasChildNodes)
            {
                foreach (HtmlNode subnode in node.ChildNodes.ToList())
                {
                    HandleNode(subnode, run, lines);
                }
            }
            RestoreStyle(run, saved);
        }

        /// <summary>
        /// Copies every style property from source to target but leaves Text alone.
        /// </summary>
        private static void RestoreStyle(Run target, Run source)
        {
            target.FontStyle = source.FontStyle;
            target.FontFamily = source.FontFamily;
            target.FontSize = source.FontSize;
            target.FontWeight = source.FontWeight;
            target.BaselineAlignment = source.BaselineAlignment;
            target.Foreground = source.Foreground;
            target.TextDecorations = source.TextDecorations;
        }

        /// <summary>
        /// Creates a new Run with the same text and style as the given one.
        /// </summary>
        private static Run CopyRun(Run toCopy)
        {
            return new Run
            {
                Text = toCopy.Text,
                FontStyle = toCopy.FontStyle,
                FontFamily = toCopy.FontFamily,
                FontSize = toCopy.FontSize,
                FontWeight = toCopy.FontWeight,
                BaselineAlignment = toCopy.BaselineAlignment,
                Foreground = toCopy.Foreground,
                TextDecorations = toCopy.TextDecorations
            };
        }
    }
}
