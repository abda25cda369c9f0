/*
 * Acts as the single start window and hosts one startup page at a time in FrameContent: launch,
 * login, onboarding or loading. Init sets the UI culture, creates the tray icon, records the
 * device id and version, and picks the first page from stored credentials. In test mode Init stops
 * before choosing a page, and OnLoaded either shows onboarding or hides this window and opens the
 * test window. The title bar buttons are wired once the template is applied.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using AlvaNex.Class;
using AlvaNex.Pages.Start;

namespace AlvaNex.Windows
{
	public partial class StartWindow : BaseWindow
	{
		/// <summary>
		/// DEFAULT has no case in SetPage, so it only hides Agree and keeps the current page.
		/// </summary>
		public enum Pages
		{
			DEFAULT,
			LOADING,
			LAUNCH,
			LOGIN,
			ONBOARDING
		}

		private static StartWindow startWindow;

		public static readonly string TermsUrl = Globals.Const.SiteUrl + "terms/";

		public static readonly string PrivacyUrl = Globals.Const.SiteUrl + "privacy/";

		/// <summary>
		/// Creates the window on first use; the constructor throws if a second window is created.
		/// </summary>
		public static StartWindow Instance
		{
			get
			{
				if (startWindow == null)
				{
					startWindow = new StartWindow();
				}
				return startWindow;
			}
		}

		/// <summary>
		/// The base constructor runs first, so Init and Select have already run before this check
		/// and assignment.
		/// </summary>
		public StartWindow()
		{
			if (startWindow != null)
			{
				throw new Exception("You need to use the Instance method instead of new");
			}
			startWindow = this;
			DataContext = this;
		}

		protected override void Init()
		{
			// The culture must be set before InitializeComponent so that localized resources load
			// in that culture.
			Thread.CurrentThread.CurrentUICulture = (Globals.State.TestMode && Test.Run) ? Test.Culture : Settings.General.LanguageCulture;
			InitializeComponent();
			TrayIcon.Create();
			AppKillList.Init();
			Globals.State.DeviceId = Helper.GetDeviceId();
			Globals.State.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			Log.Info("Version: " + Globals.State.Version);
			// Select runs in the base constructor after Init, so this value decides whether the
			// window starts shown or hidden.
			Globals.State.Minimized = Settings.General.Minimized;
			if (Globals.State.TestMode)
			{
				return;
			}
			// With no stored login and no token, the launch page is shown and the window is forced
			// visible; otherwise the loading page is shown.
			if (string.IsNullOrEmpty(Settings.Account.Login) && string.IsNullOrEmpty(Settings.Account.JwtToken))
			{
				Globals.State.Minimized = false;
				SetPage(Pages.LAUNCH);
			}
			else
			{
				SetPage(Pages.LOADING);
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// Opens the link with the system's default handler; any failure is ignored.
				System.Diagnostics.Process.Start((sender as Hyperlink).NavigateUri.ToString());
			}
			catch
			{
			}
		}

		/// <summary>
		/// MainTB exists once the template is applied; its buttons then run the handlers below.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			MainTB.Minimize += BMinimizeClick;
			MainTB.Close += BCloseClick;
		}

		private void BMinimizeClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
			ShowInTaskbar = true;
		}

		private void BCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		internal void ShowPage(Pages page = Pages.DEFAULT, object parameters = null)
		{
			SetPage(page, parameters);
			Open();
		}

		public void SetPage(Pages page, object parameters = null)
		{
			// Onboarding happens once: while the flag is set, the first LAUNCH request becomes
			// ONBOARDING and clears the flag.
			if (page == Pages.LAUNCH && Settings.FirstLaunch.Onboarding)
			{
				Settings.FirstLaunch.Onboarding = false;
				page = Pages.ONBOARDING;
			}
			// Uses the page after that redirect, so onboarding leaves Agree hidden.
			Agree.Visibility = (page == Pages.LAUNCH || page == Pages.LOGIN) ? Visibility.Visible : Visibility.Hidden;
			switch (page)
			{
			case Pages.LAUNCH:
				SetFrame(new Launch(this));
				break;
			case Pages.LOGIN:
				// The login page is a shared instance, so it is reset before each reuse.
				LoginPage.Instance.Reset();
				SetFrame(LoginPage.Instance);
				break;
			case Pages.ONBOARDING:
				SetFrame(new OnboardingPage());
				break;
			case Pages.LOADING:
				SetFrame(new Loading(this, parameters));
				break;
			}
		}

		private void SetFrame(UserControl page)
		{
			FrameContent.Children.Clear();
			FrameContent.Children.Add(page);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Outside test mode the page was already chosen in Init.
			if (!Globals.State.TestMode)
			{
				return;
			}
			if (Test.Run)
			{
				ShowPage(Pages.ONBOARDING);
				return;
			}
			Hide();
			TestWindow testWindow = new TestWindow();
			testWindow.Show();
		}
	}
}
