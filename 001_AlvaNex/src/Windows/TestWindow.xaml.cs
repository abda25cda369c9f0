/*
 * A window that configures and starts a test run. It loads the available languages into a list and
 * lets the user pick an output folder and either all languages or a chosen subset. On Run it hides
 * itself, stores the choices in the static Test settings and calls Test.Restart. Closing the
 * window ends the whole process.
 */
using AlvaNex.Class;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlvaNex.Properties;
using System;
using System.Windows.Data;

namespace AlvaNex.Windows
{
    /// <summary>
    /// Логика взаимодействия для TestWindow.xaml
    /// </summary>
    public partial class TestWindow
    {
        private List<LanguageItem> languages;

        public TestWindow()
        {
            InitializeComponent();
            languages = Cultures.GetAvailableLanguages();
            // Called with null arguments only to sync the list's enabled state with the initial
            // radio button.
            OnLanguageClick(null, null);
            ListCollectionView collection = new ListCollectionView(languages);
            SelectedLanguages.ItemsSource = collection;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        private void OnRunClick(object sender, RoutedEventArgs e)
        {
            Hide();
            Test.Path = PathTB.Text;
            Test.All = AllRB.IsChecked == true;
            // When All is chosen, Test.Languages is left as it was.
            if (SelectedRB.IsChecked == true)
                Test.Languages = GetSelectedLanguages();
            Test.Restart(QuitModifiers.RESTART);
        }

        private List<string> GetSelectedLanguages()
        {
            List<string> selecteds = new List<string>();
            // Codes follow SelectedItems order; with nothing selected an empty list is returned.
            foreach (LanguageItem language in SelectedLanguages.SelectedItems)
                selecteds.Add(language.Code);
            return selecteds;
        }

        private void OnLanguageClick(object sender, RoutedEventArgs e)
        {
            SelectedLanguages.IsEnabled = !AllRB.IsChecked.GetValueOrDefault();
            SelectedLanguages.Opacity = (AllRB.IsChecked.GetValueOrDefault()) ? 0.5 : 1;
        }

        private void OnPathSelectB( object sender, RoutedEventArgs e)
        {
            var selectFolder = new CommonOpenFileDialog
            {
                Title = "Select output path",
                IsFolderPicker = true,
                InitialDirectory = PathTB.Text,

                AddToMostRecentlyUsedList = true,
                AllowNonFileSystemItems = false,
                DefaultDirectory = PathTB.Text,
                EnsurePathExists = false,
                EnsureValidNames = true,
                Multiselect = false,
                ShowPlacesList = true
            };

            // The text box changes only when the user confirms with OK.
            if (selectFolder.ShowDialog() == CommonFileDialogResult.Ok)
            {
                PathTB.Text = selectFolder.FileName;
            }
        }
    }
}
