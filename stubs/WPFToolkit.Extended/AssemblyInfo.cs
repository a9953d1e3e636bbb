// Stand-in for the Xceed WPF toolkit, not the toolkit itself: the XAML namespace the parts use for it.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
