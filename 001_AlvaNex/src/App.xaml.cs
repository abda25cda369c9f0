/*
 * Sets up the application: the log level from settings, the working directory, crash reporting,
 * and a named mutex that allows only one running copy. A second copy broadcasts a show request,
 * which BaseWindow.WndProc handles in the running copy, and then exits. PrepareToRestart gives up
 * the mutex so that a restarted copy does not treat itself as a duplicate.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using AlvaNex.Class;
using NBug.Enums;

namespace AlvaNex
{
	public partial class App : Application
	{
		public static Mutex AppMutex;

		private readonly string appGuid = "{7E12991A-EEFE-44C1-AD57-92CD8B5E409B}";

		public App()
		{
			// The log level is set first so that every later Log call and the VPN connector use
			// the same level.
			Log.Level = (Settings.General.Logging ? LogLevel.DEBUG : LogLevel.DISABLED);
			VpnConnector.Instance.Logging(Log.Level);
			Log.Debug("App.App() started");
			// Relative paths then resolve against the executable's folder, however the app was
			// launched.
			Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			ConfigureNBug();
			Log.Debug("App() finished");
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			Log.Debug("App.OnStartup() started");
			// The mutex starts owned by this process; result is false when a mutex with this name
			// already exists, which means another copy is running.
			AppMutex = new Mutex(true, appGuid, out var result);
			if (!result)
			{
				Log.Debug("Another copy is found in memory. Send message to copy.");
				// Every top-level window gets the show request; hung windows are skipped and each
				// waits at most 50 ms.
				NativeMethods.SendMessageTimeout((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_JALREVIO_SHOWME, IntPtr.Zero, IntPtr.Zero, NativeMethods.SMTO_ABORTIFHUNG, 50, out var _);
				Log.Debug("Environment.Exit(0)");
				// Environment.Exit ends the process, so the two lines after it never run.
				Environment.Exit(0);
				Log.Debug("After Environment.Exit(0)");
				return;
			}
			Test.Init(e);
			base.OnStartup(e);
			// Window instances get the application's style keyed by the Window type by default;
			// FindResource throws if no such resource exists.
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata
			{
				DefaultValue = Current.FindResource(typeof(Window))
			});
			Log.Debug("App.OnStartup() finished");
		}

		private void ConfigureNBug()
		{
			Log.Debug("App.ConfigureNBig() started");
			NBug.Settings.ReleaseMode = true;
			NBug.Settings.WriteLogToDisk = false;
			NBug.Settings.UIMode = UIMode.Minimal;
			NBug.Settings.StoragePath = (NBug.Core.Util.Storage.StoragePath)AppDataPath.Get(null);
			NBug.Settings.AddDestinationFromConnectionString("Type=Mail;From=crash.reporter@vpnclient.example;FromName=AlvaNex Crash Reporter;Port=80;Priority=Normal;SmtpServer=mail.smtp2go.com;To=crash.reports@vendor.example;UseAttachment=False;UseAuthentication=False;UseSsl=False;");
			// Both AppDomain-level and WPF dispatcher exceptions are routed to the crash reporter.
			AppDomain.CurrentDomain.UnhandledException += NBug.Handler.UnhandledException;
			Current.DispatcherUnhandledException += NBug.Handler.DispatcherUnhandledException;
		}

		public void PrepareToRestart()
		{
			// This closes this process's handle to the named mutex, so a newly started copy can
			// acquire it.
			AppMutex.Dispose();
		}
	}
}
