// Stand-in for ReactiveUI.WPF (not served by the registry): XAML namespace mapping.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]
