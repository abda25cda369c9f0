using AlvaNex.Class;
using AlvaNex.Models;
using AlvaNex.Pages.Main.Home;
using AlvaNex.Pages.Main.Locations;
using AlvaNex.Pages.Main.Menu;
using AlvaNex.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace AlvaNex.Pages.Main
{
	/// <summary>
	/// Pages of the main window.
	/// </summary>
	public enum MainPages
	{
		HOME,
		LOCATIONS,
		MENU
	}

	/// <summary>
	/// Hosts Home, Locations and Menu; the tray reaches the connection through it.
	/// </summary>
	public partial class MainWindow : BaseWindow
	{
		private static MainWindow mainWindow;

		/// <summary>
		/// Created on first use, as StartWindow is.
		/// </summary>
		public static MainWindow Instance
		{
			get
			{
				if (mainWindow == null)
				{
					mainWindow = new MainWindow();
				}
				return mainWindow;
			}
		}

		private MainWindow()
		{
			// Test mode opens Home after the window's snapshot, in OnLoaded.
			if (!Globals.State.TestMode)
			{
				SetPage(MainPages.HOME);
			}
		}

		protected override void Init()
		{
			InitializeComponent();
		}

		public async void SetPage(MainPages page)
		{
			switch (page)
			{
				case MainPages.HOME:
					PageFrame.Navigate(await HomePage.GetInstanceAsync(this));
					break;
				case MainPages.LOCATIONS:
					PageFrame.Navigate(new LocationsPage(this));
					break;
				case MainPages.MENU:
					PageFrame.Navigate(new MenuWindow(this));
					break;
			}
		}

		public async void Connect(IpInfoModel server)
		{
			(await HomePage.GetInstanceAsync(this)).Connect(server);
		}

		public async void Disconnect(int pause)
		{
			(await HomePage.GetInstanceAsync(this)).Disconnect(pause);
		}

		private void OnNavigationClick(object sender, RoutedEventArgs e)
		{
			SetPage((MainPages)((Button)sender).Tag);
		}

		/// <summary>
		/// Pages are reached only through SetPage, so the journal would only keep old pages alive.
		/// </summary>
		private void OnNavigated(object sender, NavigationEventArgs e)
		{
			while (PageFrame.CanGoBack)
			{
				PageFrame.RemoveBackEntry();
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (Globals.State.TestMode)
			{
				Screenshot("Main", new PdfParams { Orientation = PdfOrientation.LANDSCAPE });
				SetPage(MainPages.HOME);
			}
		}
	}
}
