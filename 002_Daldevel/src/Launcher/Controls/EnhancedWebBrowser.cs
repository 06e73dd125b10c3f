namespace Daldevel.Launcher.Controls
{
    /// <summary>
    /// The Windows Forms web browser (Internet Explorer engine) that InternetExplorerWebBrowser
    /// hosts. Its document mode is the browser emulation value WindowsRegistryManager writes at
    /// start.
    /// </summary>
    public class EnhancedWebBrowser : System.Windows.Forms.WebBrowser
    {
    }
}
