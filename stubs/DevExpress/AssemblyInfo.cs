// Stand-in for the DevExpress WPF library: the XAML namespace the launcher's views use.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
