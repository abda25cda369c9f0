using AlvaNex.Models;
using System.Windows.Controls;

namespace AlvaNex.UserControls
{
    /// <summary>
    /// The chosen server of the home page (flag and name under a caption); a click opens the
    /// quick-connect list.
    /// </summary>
    public partial class CurrentServer : Button
    {
        #region Fields

        private IpInfoModel server;

        #endregion

        #region Properties

        /// <summary>
        /// The flag and name are bound to the server, so its later updates are shown too.
        /// </summary>
        public IpInfoModel Server
        {
            get => server;
            set
            {
                server = value;
                ServerSP.DataContext = value;
            }
        }

        /// <summary>
        /// The caption above the server, e.g. the recommended location.
        /// </summary>
        public string Title
        {
            get => TitleTB.Text;
            set => TitleTB.Text = value;
        }

        #endregion

        #region Constructors

        public CurrentServer()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Points the arrow up while the list is open and down when it is closed.
        /// </summary>
        public void SetOpenState(bool open)
        {
            ArrowTB.Text = open ? "▲" : "▼";
        }

        #endregion
    }
}
