/*
 * Runs the login screen of the start window as one shared page instance. A login attempt first
 * checks that both editors have text and marks whichever is empty; otherwise it passes the trimmed
 * email and the unchanged password to the start window's loading page. Each time the page loads,
 * it shows any pending Message once, refills the saved login and clears the password. In test mode
 * it also captures snapshots of the error states before switching to the loading page. Focusing an
 * editor clears every error mark.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaNex.Class;
using Localization = AlvaNex.Resources.Localization.Localization;
using AlvaNex.UserControls;
using AlvaNex.UserControls.Dialogs;
using AlvaNex.Windows;

namespace AlvaNex.Pages.Start
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : UserControl
    {

        public string Message { get; internal set; }

        private enum Fields { Email, Password, Both }
        /// <summary>
        /// Created on first read of Instance and reused afterwards, so field contents survive
        /// between visits until Reset runs.
        /// </summary>
        private static LoginPage instance;

        public static LoginPage Instance
        {
            get
            {
                if (instance == null) { instance = new LoginPage(); }
                return instance;
            }
        }

        /// <summary>
        /// Private so the page is only reached through Instance; the flow direction is read only
        /// here, at creation.
        /// </summary>
        private LoginPage()
        {
            InitializeComponent();
            FlowDirection = Settings.General.LanguageFlowDirection;
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            StartWindow self = Window.GetWindow(this) as StartWindow;
            self.ShowPage(StartWindow.Pages.LAUNCH, null);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            DialogWindow _dialog = new DialogWindow()
            {
                Title = Localization.login_bottom_sheet_forgot_password,
                Content = new ForgotPassword(),
                Center = true,
            };
            // Test hook that snapshots this dialog when the dialog invokes OnTest.
            _dialog.OnTest = (object _s, RoutedEventArgs _e) =>
            {
                Test.VisualSnapshot(_dialog, "Main.Menu.Settings.General", new PdfParams() { NewPage = false, Row = 6 });
                NotificiationWindow.Show("Test");
            };
            BaseWindow.DialogShow(_dialog, StartWindow.Instance);
            // Marks the navigate request handled so it is not processed further.
            e.Handled = true;
        }

        private void Error(string message, Fields fields = Fields.Both)
        {
            ErrorBox.Show(message);
            if (fields == Fields.Email || fields == Fields.Both) { EmailTE.Error(true); }
            if (fields == Fields.Password || fields == Fields.Both) { PasswordTE.Error(true); }
        }

        private void ResetError()
        {
            ErrorBox.Close();
            EmailTE.Error(false);
            PasswordTE.Error(false);
        }

        private void LoginClick(object sender, RoutedEventArgs e)
        {
            // Picks the fields to mark: email filled and password empty gives Password, email
            // empty and password filled gives Email, both empty gives Both.
            if (EmailTE.IsEmpty || PasswordTE.IsEmpty) { Error(Localization.fill_all_fields, !EmailTE.IsEmpty ? Fields.Password : !PasswordTE.IsEmpty ? Fields.Email : Fields.Both); return; }

            // Only the email is trimmed; the password is passed exactly as typed.
            String email = EmailTE.Text.Trim();
            StartWindow self = Window.GetWindow(this) as StartWindow;
            self.ShowPage(StartWindow.Pages.LOADING, new Auth()
            {
                Login = email,
                Password = PasswordTE.Text,
            });
        }

        private async void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Clearing Message after showing it stops the same text from appearing on the next
            // load.
            if (Message != null) { ErrorBox.Show(Message); Message = null; } else { ErrorBox.Close(); }
            Reset();
            if (Globals.State.TestMode)
            {
                StartWindow startWindow = Window.GetWindow(this) as StartWindow;
                startWindow.Screenshot("Start.Login", new PdfParams() { Orientation = PdfOrientation.LANDSCAPE });
                Error(Localization.fill_all_fields);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Start.Login.Error.FillAllFileds", new PdfParams() { Row = 4 });

                Error(Localization.error_invalid_email);
                await Helper.SleepAsync(1);
                Test.VisualSnapshot(ErrorBox, "Start.Login.Error.InvalidEmail", new PdfParams() { NewPage = false, Row = 6 });

                startWindow.SetPage(StartWindow.Pages.LOADING, null);
            }
        }

        private void OnEditorsFocus(object sender, RoutedEventArgs e)
        {
            ResetError();
        }

        private void OnEnter(object sender, KeyEventArgs e)
        {
            LoginB.Focus();
            // LoginClick never reads its arguments, so null is passed for both.
            LoginClick(null, null);
        }

        internal void Reset()
        {
            // Returns early before the page is loaded; OnPageLoaded calls it again once loading
            // finishes.
            if (!IsLoaded) { return; }
            string login = Settings.Account.Login;
            // With no saved login, the email editor keeps whatever text it already has.
            if (login != null) { EmailTE.Text = login; }
            PasswordTE.Text = "";
        }
    }
}
