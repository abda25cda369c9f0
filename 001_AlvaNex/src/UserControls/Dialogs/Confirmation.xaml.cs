using System.Windows;

namespace AlvaNex.UserControls.Dialogs
{
    /// <summary>
    /// The choices of the confirmation dialog.
    /// </summary>
    public enum Answers
    {
        YES,
        NO
    }
}
