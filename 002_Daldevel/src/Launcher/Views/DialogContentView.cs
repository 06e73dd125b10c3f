/*
 * Builds a two-column dialog layout in code. The left column holds a fixed 70x70 image loaded from
 * the "launcher" resource. The right column holds a presenter that shows whatever is assigned to
 * DialogContent. Because DialogContent is the content property, child elements written in XAML go
 * into DialogContent and do not replace the grid.
 */
namespace Daldevel.Launcher.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Daldevel.Launcher.Helpers;

    [System.Windows.Markup.ContentProperty(nameof(DialogContent))]
    public class DialogContentView : UserControl
    {
        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogContentView));

        public DialogContentView()
        {
            // FindResource throws if no resource named "launcher" can be reached, so the
            // constructor fails instead of showing an empty image.
            var image = new Image()
            {
                Width = 70,
                Height = 70,
                Margin = new Thickness(25),
                VerticalAlignment = VerticalAlignment.Top,
                Source = ImageHelper.GetSvgImageSource((System.Uri)FindResource("launcher"))
            };

            // The binding's source is the control itself rather than its DataContext, so the
            // presenter follows DialogContent whatever data context is inherited.
            var binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(nameof(DialogContent)),
            };

            var contentPresenter = new ContentPresenter()
            {
                Margin = new Thickness(0, 50, 25, 25),
                MaxWidth = 1000,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            contentPresenter.SetBinding(ContentPresenter.ContentProperty, binding);
            Grid.SetColumn(contentPresenter, 1);

            var grid = new Grid();
            // Column 0 sizes to the image, which is 70 wide plus a 25 margin on each side, so 120
            // units. Column 1 gets the rest, but never less than 250.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = 250 });
            grid.Children.Add(image);
            grid.Children.Add(contentPresenter);

            Content = grid;
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }
    }
}
