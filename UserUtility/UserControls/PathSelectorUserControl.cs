/*
 * A folder-path field whose Path dependency property holds the value. Typing in the inner text box
 * writes Path, and the browse button writes the folder picked in a modal PathSelectorWindow.
 * PathCambiato then copies Path back into the text box and raises OnTextChanged. The callback only
 * rewrites the box when its text differs, so a keystroke goes box, Path, callback without looping
 * back.
 */
using System.Windows;
using System.Windows.Controls;
using UserUtility.Common;
using UserUtility.Windows;
using static UserUtility.Delegate.DelegateClass;

namespace UserUtility.UserControls
{
    /// <summary>
    /// A folder path: typed in the text box or chosen with the browse button. OnTextChanged is
    /// raised whenever Path changes, from the user or from code.
    /// </summary>
    public class PathSelectorUserControl : UserControl
    {
        /// <summary>
        /// Two-way by default, so a binding on Path updates its source without Mode=TwoWay; the
        /// default is an empty string, matching an empty box.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register(nameof(Path), typeof(string), typeof(PathSelectorUserControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PathCambiato));

        private readonly TextBlock lbl = new TextBlock { Margin = new Thickness(2, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox txt = new TextBox { MinHeight = 28, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly Button btn = new Button { Content = "...", MinWidth = 40, Margin = new Thickness(4, 0, 0, 0) };

        public event OnPropertyChangedEventHandler OnTextChanged;

        public PathSelectorUserControl()
        {
            DockPanel.SetDock(lbl, Dock.Left);
            DockPanel.SetDock(btn, Dock.Right);
            // Label and button are docked first; the text box, as last child, fills the width left
            // between them.
            Content = new DockPanel { Children = { lbl, btn, txt } };
            txt.TextChanged += (s, e) => Path = txt.Text;
            btn.Click += (s, e) =>
            {
                PathSelectorWindow w = new PathSelectorWindow();
                // true asks for folders only; a Path that does not exist opens the window on the
                // drives.
                w.Initialize(true, Path);
                w.ShowDialog();
                // Result stays null when the dialog is cancelled, so Path is then left unchanged.
                if (w.Result != null) Path = w.Result;
            };
        }

        public string Label
        {
            get => lbl.Text;
            set => lbl.Text = value;
        }

        public string Path
        {
            get => (string)GetValue(PathProperty);
            set => SetValue(PathProperty, value);
        }

        private static void PathCambiato(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PathSelectorUserControl c = (PathSelectorUserControl)d;
            // Null counts as empty, so setting Path to null on an empty box leaves the box alone;
            // after a keystroke the texts already match and nothing is rewritten.
            if (c.txt.Text != ((string)e.NewValue ?? string.Empty)) c.txt.Text = (string)e.NewValue;
            c.OnTextChanged?.Invoke(c, new OnPropertyChangedEventArgs(e.NewValue));
        }
    }
}
