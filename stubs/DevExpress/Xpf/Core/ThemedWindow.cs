// Stand-in for the DevExpress WPF library: the themed window is a plain window (no theming).
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
    }
}
