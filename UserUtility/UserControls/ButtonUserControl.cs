using System.Windows;
using System.Windows.Controls;

namespace UserUtility.UserControls
{
    /// <summary>
    /// A button sized for touch screens.
    /// </summary>
    public class ButtonUserControl : Button
    {
        public ButtonUserControl()
        {
            MinWidth = 80;
            MinHeight = 36;
            Padding = new Thickness(10, 4, 10, 4);
        }
    }
}
