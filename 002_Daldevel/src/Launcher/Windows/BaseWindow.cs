using DevExpress.Xpf.Core;
using Daldevel.Launcher.ViewModels;
using System.Windows;

namespace Daldevel.Launcher.Windows
{
    public class BaseWindow : ThemedWindow
    {
        public BaseWindow()
        {
            Owner = App.Current.ActiveWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == DataContextProperty && e.NewValue is IBaseWindowViewModel viewModel)
            {
                viewModel.BaseWindow = this;
            }
        }
    }
}
