/*
 * A start-window page for users who are not logged in: it opens the site's order page in the
 * browser, or asks the hosting StartWindow to switch to the login or onboarding page. In test mode
 * it screenshots itself on load and then moves straight on to login.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using AlvaNex.Class;
using AlvaNex.Windows;

namespace AlvaNex.Pages.Start
{
    /// <summary>
    /// Interaction logic for Launch.xaml
    /// </summary>
    public partial class Launch : UserControl
    {
        private readonly StartWindow startWindow;

        public Launch(StartWindow window)
        {
            startWindow = window;
            InitializeComponent();
            // Takes the text direction from the language setting.
            FlowDirection = Settings.General.LanguageFlowDirection;
        }

        private void SubscribeNowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start($"{Globals.Const.SiteUrl}order/?plan=pc");
            }
            catch { }
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            startWindow.SetPage(StartWindow.Pages.LOGIN);
        }

        private void OnWelcomeScreens(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            startWindow.SetPage(StartWindow.Pages.ONBOARDING);
            // Marking the event handled stops the hyperlink from doing its own navigation, so only
            // the page switch happens.
            e.Handled = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Globals.State.TestMode)
            {
                startWindow.Screenshot("Start.Launch", new PdfParams { Orientation = PdfOrientation.LANDSCAPE });
                // Advances automatically so the test run continues to the login page.
                startWindow.SetPage(StartWindow.Pages.LOGIN);
            }
        }
    }
}
