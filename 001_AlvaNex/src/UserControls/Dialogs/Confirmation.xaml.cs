using System;
using System.Windows;
using System.Windows.Controls;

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

    /// <summary>
    /// A question with Yes and No; the answer goes to the callback given by the caller.
    /// </summary>
    public partial class Confirmation : UserControl
    {
        private readonly Action<Answers> answered;

        public Confirmation(string question, Action<Answers> onAnswer)
        {
            InitializeComponent();
            QuestionTB.Text = question;
            answered = onAnswer;
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            Answer(Answers.YES);
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Answer(Answers.NO);
        }

        /// <summary>
        /// Closes the dialog before answering. Expects to be hosted directly in a DialogWindow.
        /// </summary>
        private void Answer(Answers answer)
        {
            var parent = this.Parent as DialogWindow;
            parent.Close.Invoke(this, null);
            answered(answer);
        }
    }
}
