/*
 * Builds a single labeled row in code. A text label sits in an auto-sized left column, and the
 * InnerContent element fills a star column to its right. Both are bound to this control's own
 * properties, so setting Label or InnerContent later updates the row. The left column belongs to
 * the shared size group "labeledView_Width". When an ancestor sets Grid.IsSharedSizeScope, every
 * LabeledView in that scope takes the width of the widest label, and the inner contents line up.
 */
namespace Daldevel.Launcher.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    [System.Windows.Markup.ContentProperty(nameof(InnerContent))]
    public class LabeledView : UserControl
    {
        /// <summary>
        /// Typed as UIElement, so only visual elements can be set here, unlike DialogContentView,
        /// which accepts any object.
        /// </summary>
        public static readonly DependencyProperty InnerContentProperty =
            DependencyProperty.Register(nameof(InnerContent), typeof(UIElement), typeof(LabeledView));

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(LabeledView));

        public LabeledView()
        {
            var binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(nameof(Label)),
            };

            // The right margin of 20 keeps the label text apart from the inner content.
            var label = new Label
            {
                Margin = new Thickness(0, 0, 20, 0),
            };
            label.SetBinding(ContentPresenter.ContentProperty, binding);

            var contentPresenter = new ContentPresenter();
            // A fresh Binding is built for the second target, because the first one's path points
            // at Label.
            binding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(nameof(InnerContent)),
            };
            contentPresenter.SetBinding(ContentPresenter.ContentProperty, binding);
            Grid.SetColumn(contentPresenter, 1);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "labeledView_Width" });
            // The star width gives the inner content all the width left after the label column.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(label);
            grid.Children.Add(contentPresenter);

            Content = grid;
        }

        public UIElement InnerContent
        {
            get => (UIElement)GetValue(InnerContentProperty);
            set => SetValue(InnerContentProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
