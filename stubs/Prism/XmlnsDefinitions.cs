// Stands in for the XAML namespace declarations of the Prism library (not served): the XAML
// namespace "http://prismlibrary.com/" that the viewer's App.xaml uses for PrismApplication.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Ioc")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
