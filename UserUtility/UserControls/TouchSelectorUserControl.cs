/*
 * Shows a list as padded tiles in a WrapPanel inside a ListBox. Items passes straight through to
 * the ListBox's ItemsSource. SelectedItem is a dependency property kept in step with the ListBox's
 * selection by a two-way binding set up in the constructor.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace UserUtility.UserControls
{
    /// <summary>
    /// The items side by side as large selectable tiles, wrapping onto new rows.
    /// </summary>
    public class TouchSelectorUserControl : UserControl
    {
        private readonly ListBox lst = new ListBox
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))),
            BorderThickness = new Thickness(0)
        };

        public TouchSelectorUserControl()
        {
            Style stile = new Style(typeof(ListBoxItem));
            // Padding and margin in the item container style enlarge every tile as a touch target.
            stile.Setters.Add(new Setter(PaddingProperty, new Thickness(12, 8, 12, 8)));
            stile.Setters.Add(new Setter(MarginProperty, new Thickness(2)));
            lst.ItemContainerStyle = stile;
            // With horizontal scrolling off, the WrapPanel is limited to the list's width, so
            // tiles wrap onto new rows instead of running off to the right.
            ScrollViewer.SetHorizontalScrollBarVisibility(lst, ScrollBarVisibility.Disabled);
            // The binding's Source is this control, so selection flows both ways between the
            // ListBox and SelectedItem regardless of DataContext.
            lst.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(SelectedItem)) { Source = this, Mode = BindingMode.TwoWay });
            Content = lst;
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object),
            typeof(TouchSelectorUserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>The chosen item; bindable both ways.</summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public IEnumerable Items
        {
            get => lst.ItemsSource;
            set => lst.ItemsSource = value;
        }
    }
}
