// Stands in for Silverlight's XamlReader.Load(string), which WPF lacks: the Silverlight part
// compiles against WPF, so this hands the XAML text on to XamlReader.Parse.
namespace System.Windows.Markup
{
	internal static class SilverlightXamlReader
	{
		extension(XamlReader)
		{
			public static object Load(string xaml)
			{
				return XamlReader.Parse(xaml);
			}
		}
	}
}
