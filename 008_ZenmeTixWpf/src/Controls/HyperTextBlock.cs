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
        /// The default is an empty string, so the getter never returns null before a value is set.
        /// </summary>
        public static readonly DependencyProperty HTMLProperty =
            DependencyProperty.Register(name: nameof(HTML),
                                        propertyType: typeof(object),
                                        ownerType: typeof(HyperTextBlock),
                                        typeMetadata: new PropertyMetadata(""));

        /// <summary>
        /// Inlines are rebuilt only through this setter. Values set by a binding or style go
        /// through SetValue and do not reach this setter, so nothing is rendered for them.
        /// </summary>
        public object HTML
        {
            get => GetValue(HTMLProperty);

            set
            {
                Inlines.Clear();
                SetValue(HTMLProperty, value);
                // A null value throws here.
                Inlines.AddRange(HTML_2_Inlines_Converter.Convert(value.ToString()));
            }
        }
    }

    public static class HTML_2_Inlines_Converter
    {
        public static List<Run> Convert(string htmlStr)
        {
            var list = new List<Run>();
            var doc = new HtmlDocument();

            doc.LoadHtml(htmlStr);
            // Top-level text becomes a plain Run. Elements are walked with one shared Run, so
            // their styling carries over.
            foreach (var node in doc.DocumentNode.ChildNodes.ToList())
            {
                var run = new Run();
                // An element without children, such as a top-level <br>, adds its inner text,
                // which is empty, and its newline is lost.
                if (!node.HasChildNodes)
                {
                    run.Text = node.InnerText;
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
            // Each text node is emitted as a copy carrying the styling gathered so far. The text
            // is then cleared so it is not repeated.
            if (node.Name == "#text")
            {
                run.Text = node.InnerText;
                lines.Add(CopyRun(run));
                run.Text = "";
            }
            else
            {
                if (node.Name == "br")
                {
                    // A <br> is appended to the shared Run's text, so the newline shows up at the
                    // start of the next text node's copy only if that node does not overwrite the
                    // text. Text nodes assign rather than append, so the newline is discarded.
                    run.Text += Environment.NewLine;
                }
                // Styles are never reset when a tag closes, so formatting from <b> also applies to
                // every later sibling inside the same top-level element.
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
                if (node.Name == "font" && node.Attributes.Count > 0)
                {
                    foreach (var fAttribute in node.Attributes)
                    {
                        if (fAttribute.Name == "color")
                        {
                            try
                            {
                                // A colour name or hex text that cannot be parsed throws. It is
                                // swallowed, so the previous colour remains.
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
                                // Size uses the current culture. An invalid size is ignored.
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
            if (node.HasChildNodes)
            {
                foreach (HtmlNode subnode in node.ChildNodes.ToList())
                {
                    HandleNode(subnode, run, lines);
                }
            }
        }

        private static Run CopyRun(Run toCopy)
        {
            // A copy is needed because the shared Run keeps being changed, and a Run can belong to
            // only one inline collection.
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
