/*
 * Lists AppKill entries, filled once by ProcessList.InitAppList and shown sorted by Name, and lets
 * each click toggle an entry's Selected flag. Add copies each selected entry into
 * AppKillList.Instance and then closes the hosting DialogWindow.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AlvaNex.Class;

namespace AlvaNex.UserControls.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AppSelector.xaml
    /// </summary>
    public partial class AppSelector : UserControl
    {
        public readonly ObservableCollection<AppKill> list = new ObservableCollection<AppKill>();
        public AppSelector()
        {
            InitializeComponent();
            ProcessList.InitAppList(ref list);

            BindList();
        }
        private void BindList()
        {
            // The view sorts only what is displayed, while list keeps its own order and stays the
            // collection that OnAddClick walks.
            ListCollectionView lcv = new ListCollectionView(list);
            lcv.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            AppLV.ItemsSource = lcv;


        }
        private void OnAddClick(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach(AppKill item in list)
            {
                if (item.Selected)
                {
                    AppKillList.Instance.Add(item);
                }
            }
            var parent = this.Parent as DialogWindow;
            parent.Close.Invoke(null, null);
        }

        private void OnAppClick(object sender, MouseButtonEventArgs e)
        {
            var model = AppLV.SelectedItem as AppKill;
            if (model == null)
                return;
            // Each click flips the flag, so clicking the same row twice deselects it again.
            model.Selected = !model.Selected;
        }
    }
}
