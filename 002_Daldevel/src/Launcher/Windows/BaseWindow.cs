using DevExpress.Xpf.Core;
using Daldevel.Launcher.ViewModels;
using System.Windows;

namespace Daldevel.Launcher.Windows
{
    public class BaseWindow : ThemedWindow
    {
        public BaseWindow()
        {
            // Only a shown window can own another; the first window of the application is itself
            // the application's main window and gets no owner.
            var owner = App.Current.ActiveWindow;
            if (owner != this && owner?.IsVisible == true)
            {
                Owner = owner;
            }
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Any view model implementing IBaseWindowViewModel that is set as the DataContext is
            // handed this window.
            if (e.Property == DataContextProperty && e.NewValue is IBaseWindowViewModel viewModel)
            {
                viewModel.BaseWindow = this;
            }
        }
    }
}
