// Small stand-in for the AutoUpdater.NET package, which no package registry serves.
// Written from the client's calls (HomePage.xaml.cs: InitAutoUpdater, OnPeriodCheckUpdate, OnAutoUpdaterCloseApp).
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
	public delegate void ApplicationExitEventHandler();

	public static class AutoUpdater
	{
		/// <summary>
		/// Raised on the UI thread after the downloaded installer was started; the application is
		/// expected to quit so the installer can replace its files.
		/// </summary>
		public static event ApplicationExitEventHandler ApplicationExitEvent;

		/// <summary>
		/// Checks xmlUrl in the background; the XML is &lt;item&gt;&lt;version&gt;1.2.3.4&lt;/version&gt;&lt;url&gt;installer&lt;/url&gt;&lt;/item&gt;.
		/// </summary>
		public static void Start(string xmlUrl)
		{
			var dispatcher = Application.Current.Dispatcher;
			var installed = Assembly.GetEntryAssembly().GetName().Version;
			Task.Run(() => Check(xmlUrl, installed, dispatcher));
		}

		/// <summary>
		/// Network, parse, download and start failures are silent; the next Start tries again.
		/// </summary>
		private static void Check(string xmlUrl, Version installed, Dispatcher dispatcher)
		{
			try
			{
				string xml;
				using (var client = new WebClient())
				{
					xml = client.DownloadString(xmlUrl);
				}
				var item = XDocument.Parse(xml).Root;
				var version = new Version(item.Element("version").Value.Trim());
				var url = item.Element("url").Value.Trim();
				if (version <= installed)
				{
					return;
				}

				var answer = dispatcher.Invoke(() => MessageBox.Show(
					"A new version " + version + " is available (installed: " + installed + "). Download and install it now?",
					"Update available", MessageBoxButton.YesNo, MessageBoxImage.Information));
				if (answer != MessageBoxResult.Yes)
				{
					return;
				}

				var installer = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
				using (var client = new WebClient())
				{
					client.DownloadFile(url, installer);
				}
				Process.Start(installer);
				dispatcher.Invoke(() => ApplicationExitEvent?.Invoke());
			}
			catch (Exception)
			{
				// Silent: an update check must never disturb the user.
			}
		}
	}
}
