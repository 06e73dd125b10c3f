/*
 * Window that shows an exception through the ExceptionWindowViewModel held in its DataContext.
 */
using System;
using System.Windows;
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Logique d'interaction pour ExceptionWindow.xaml
    /// </summary>
    public partial class ExceptionWindow : BaseWindow
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so the XAML has set the DataContext
        /// before the exception is assigned.
        /// </summary>
        public ExceptionWindow(Exception exception) : this()
        {
            (DataContext as ExceptionWindowViewModel).Exception = exception;
        }

        public ExceptionWindow()
        {
            InitializeComponent();
        }
    }
}
