/*
 * Serves as the base for the app's windows. A main window hides instead of closing and records
 * itself as the current window in shared global state. A window that sets suppressMain in Init
 * acts as a plain popup. The constructor calls the derived Init first, then reads suppressMain to
 * decide on the message hook and command bindings, then shows or hides the window through Select.
 * The hook handles the single-instance show request and a shutdown request. Dialogs are placed in
 * a host window's Dialog template grid, with its Shadow grid shown behind them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using AlvaNex.Class;
using AlvaNex.UserControls;

namespace AlvaNex.Windows
{
	[TemplatePart(Name = "Dialog", Type = typeof(Grid))]
	[TemplatePart(Name = "Shadow", Type = typeof(Grid))]
	[TemplatePart(Name = "MainTB", Type = typeof(TitleBar))]
	public class BaseWindow : Window
	{
		public bool IsClosed { get; private set; }

		protected Grid Dialog;

		protected Grid Shadow;

		public TitleBar MainTB;

		/// <summary>
		/// Acts as the fallback host for DialogShow when no host is passed.
		/// </summary>
		protected static BaseWindow instance;

		/// <summary>
		/// Must be set inside Init; the constructor reads it right after Init, so setting it later
		/// does not change the hook or the bindings.
		/// </summary>
		protected bool suppressMain;

		/// <summary>
		/// Lets ForceClose get past the hide-instead-of-close logic in OnClosing.
		/// </summary>
		private bool forceClose;

		public BaseWindow()
		{
			TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
			Init();
			FlowDirection = Settings.General.LanguageFlowDirection;
			if (!suppressMain)
			{
				InitWndProc();
				CommandBindings.Add(Commands.QuitBinding);
				CommandBindings.Add(Commands.OpenAppBinding);
				CommandBindings.Add(Commands.LogoutBinding);
			}
			Select();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// These fields stay null until the template is applied, or if the template lacks these
			// parts.
			Dialog = Template.FindName("Dialog", this) as Grid;
			Shadow = Template.FindName("Shadow", this) as Grid;
			MainTB = Template.FindName("MainTB", this) as TitleBar;
		}

		protected virtual void Init()
		{
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			IsClosed = true;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// A main window is hidden and taken out of the taskbar instead of closed, unless
			// ForceClose was called or the app is shutting down.
			if (!suppressMain && !forceClose && !Globals.State.Shutdown)
			{
				Hide();
				ShowInTaskbar = false;
				e.Cancel = true;
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			ShowInTaskbar = !suppressMain;
			Globals.State.Minimized = false;
			if (!suppressMain)
			{
				Globals.State.CurrentWindow = this;
			}
		}

		public void Select()
		{
			if (suppressMain)
			{
				ShowInTaskbar = false;
				Open();
				return;
			}
			Globals.State.CurrentWindow = this;
			ShowInTaskbar = true;
			// While the app is minimized, the window becomes the current window but stays hidden.
			if (Globals.State.Minimized)
			{
				Hide();
			}
			else
			{
				Open();
			}
		}

		public void Open()
		{
			Globals.State.Minimized = false;
			if (!suppressMain)
			{
				Globals.State.CurrentWindow = this;
			}
			WindowState = WindowState.Normal;
			ShowInTaskbar = !suppressMain;
			Show();
			// Setting Topmost and then clearing it brings the window to the front without keeping
			// it always on top.
			Topmost = true;
			Topmost = false;
		}

		protected void InitWndProc()
		{
			WindowInteropHelper helper = new WindowInteropHelper(this);
			// EnsureHandle creates the native handle before the window is shown, so the hook
			// receives messages even while the window is hidden.
			helper.EnsureHandle();
			HwndSource.FromHwnd(helper.Handle).AddHook(WndProc);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// This message comes from a second copy's broadcast in App.OnStartup and reopens
			// whichever window is current.
			if (msg == NativeMethods.WM_JALREVIO_SHOWME)
			{
				Log.Debug("Received WM_JALREVIO_SHOWME");
				Commands.OpenApp.Execute(null, Globals.State.CurrentWindow);
				string text = Globals.State?.CurrentWindow?.ToString();
				Log.Debug("Open Window '" + text + "'");
				handled = true;
			}
			if (msg == NativeMethods.WM_JALREVIO_SHUTDOWN)
			{
				Log.Debug("Received WM_JALREVIO_SHUTDOWN");
				Commands.Quit(QuitModifiers.FORCE);
				Log.Debug("Commands.Quit()");
				handled = true;
			}
			return IntPtr.Zero;
		}

		public static void DialogShow(DialogWindow dialog, BaseWindow host = null)
		{
			BaseWindow baseWindow = host ?? instance;
			if (baseWindow != null)
			{
				baseWindow.Shadow.Visibility = Visibility.Visible;
				// OnDialogClose clears every child of the host's Dialog grid, not just this
				// dialog, and then hides the shadow.
				dialog.Close += baseWindow.OnDialogClose;
				baseWindow.Dialog.Children.Add(dialog);
			}
		}

		private void OnDialogClose(object sender, RoutedEventArgs e)
		{
			Dialog.Children.Clear();
			Shadow.Visibility = Visibility.Hidden;
		}

		public void ForceClose()
		{
			forceClose = true;
			Close();
		}

		internal void Screenshot(string filename, PdfParams param = null)
		{
			Test.VisualSnapshot(this, filename, param);
		}
	}
}
