/*
 * A labelled row: Title lives only in the TitleL label, while Data keeps its own field and mirrors
 * each assigned value into DataL.
 */
using AlvaNex.Class;
using AlvaNex.Properties;
using System.Windows.Controls;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// Логика взаимодействия для AccountRecord.xaml
    /// </summary>
    public partial class AccountRecord : UserControl
    {
        private string data;
        public string Title { get => (string)TitleL.Content; set => TitleL.Content = value; }
        public string Data
        {
            get => data;
            set
            {
                data = value;
                DataL.Content = value;
            }
        }

        public AccountRecord()
        {
            InitializeComponent();
            // Bindings in the markup resolve against this control.
            DataContext = this;
        }
    }
}
