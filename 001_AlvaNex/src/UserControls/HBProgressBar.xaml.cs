/*
 * Exposes the inner bar's double value as an int, so any fractional value is truncated on read,
 * e.g. 42.7 reads as 42.
 */
using System.Windows.Controls;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// The loading progress, 0 to 100.
    /// </summary>
    public partial class HBProgressBar : UserControl
    {
        #region Properties

        public int Value
        {
            get => (int)Bar.Value;
            set => Bar.Value = value;
        }

        #endregion

        #region Constructors

        public HBProgressBar()
        {
            InitializeComponent();
        }

        #endregion
    }
}
