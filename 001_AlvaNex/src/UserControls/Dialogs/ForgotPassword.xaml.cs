/*
 * Runs a one-field password reset form in two stages. The first submit validates the email and
 * sends it to JalreVioApi.Instance.ForgotPassword. After a status 200 reply, the same button
 * closes the parent DialogWindow. Button clicks and Enter share OnSubmit, Error switches the
 * message and editor to the error look, and focusing the editor restores the hint. The editor
 * starts with the stored account login.
 */
using AlvaNex.Class;
using AlvaNex.Models.JalreVioApi;
using Localization = AlvaNex.Resources.Localization.Localization;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AlvaNex.UserControls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для ForgotPassword.xaml
    /// </summary>
    public partial class ForgotPassword : UserControl
    {
        /// <summary>
        /// Once set true, it is never reset, so later submits only close the dialog.
        /// </summary>
        bool success = false;
        public ForgotPassword()
        {
            InitializeComponent();
        }
        private async void OnSubmit(object sender, RoutedEventArgs e)
        {
            if (success)
            {
                var dialog = this.Parent as DialogWindow;
                dialog.Close.Invoke(this, null);
                return;
            }

            if (EmailTE.IsEmpty)
            {
                Error(Localization.error_empty_email);
                return;
            }
            if (!Helper.IsEmailValid(EmailTE.Text))
            {
                Error(Localization.error_invalid_email);
                return;
            }

            // Keeping the button disabled during the await also blocks the Enter handler, which
            // checks IsEnabled, so a second request cannot start.
            ConfirmB.IsEnabled = false;
            ForgotPasswordResponse response = await JalreVioApi.Instance.ForgotPassword(EmailTE.Text);
            // A null response, a missing Response or any status other than 200 counts as failure.
            success = response?.Response?.Status == 200;
            ConfirmB.IsEnabled = true;

            if (success)
            {
                MessageTB.Foreground = new SolidColorBrush(Colors.White);
                MessageTB.Text = Localization.password_reset_message; 
                EmailTE.IsEnabled = false;
                EmailTE.Error(false);
                ConfirmB.Content = Localization.onboarding_got_it;
            }
            else
            {
                Error(Localization.error_undefined);
            }
        }

        private void Error(string message)
        {
            // The error color sets errors apart from the white used for hints and the success
            // message.
            MessageTB.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(242, 163, 172));
            MessageTB.Text = message;
            EmailTE.Error(true);
        }

        /// <summary>
        /// Enter in the editor runs the same path as the button, and not while it is disabled.
        /// </summary>
        private void OnSubmit(object sender, KeyEventArgs e)
        {
            if (ConfirmB.IsEnabled)
                OnSubmit(sender, new RoutedEventArgs());
        }

        private void OnEditorsFocus(object sender, RoutedEventArgs e)
        {
            MessageTB.Text = Localization.forgot_password_bottom_sheet_email_hint;
            MessageTB.Foreground = new SolidColorBrush(Colors.White);
            EmailTE.Error(false);
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            EmailTE.Text = Settings.Account.Login; 
        }
    }
}
