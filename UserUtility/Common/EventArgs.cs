using System;

namespace UserUtility.Common
{
    /// <summary>
    /// Raised after a control's value has changed, from the user or from code.
    /// </summary>
    public class OnPropertyChangedEventArgs : EventArgs
    {
        public OnPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }

    /// <summary>
    /// Raised while the user edits a control, with the value being entered.
    /// </summary>
    public class OnChangingEventArgs : EventArgs
    {
        public OnChangingEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }
}
