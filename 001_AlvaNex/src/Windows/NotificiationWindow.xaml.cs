/*
 * Shows a short toast. Show creates a popup window, places it at the bottom right of the primary
 * screen's working area and slides it upward. After a timeout it fades the window out and
 * force-closes it. In test mode it instead shows two localized messages, takes a screenshot of
 * each and finishes the test run.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AlvaNex.Class;
using Localization = AlvaNex.Resources.Localization.Localization;
using AlvaNex.UserControls;

namespace AlvaNex.Windows
{
	public partial class NotificiationWindow : BaseWindow
	{
		/// <summary>
		/// Sets the time in milliseconds before the fade begins; it is cut to 1000 during shutdown.
		/// </summary>
		private int Timeout { get; set; } = 4000;


		protected override void Init()
		{
			InitializeComponent();
			suppressMain = true;
			// The base constructor shows the window after Init, so it opens off-screen.
			Top = -1000.0;
			Loaded += delegate
			{
				// MainTB is set only once the template is applied, so the Close handler is
				// attached in Loaded.
				MainTB.Close += delegate
				{
					Close();
				};
			};
		}

		private async void ShowMessage(string message)
		{
			MainTB.Minimized = false;
			MainTB.Height = 33.0;
			MainTB.FontSize = 16.0;
			MessageTB.Text = message;
			// Kept off-screen, as Init placed it, so the window gets its measured size without
			// appearing at a default spot.
			Top = -1000.0;
			Show();
			System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			// The working area is in device pixels; TransformFromDevice converts it to WPF units,
			// so at 150% scaling a right edge of 1920 becomes 1280.
			Matrix transformFromDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
			Point point = transformFromDevice.Transform(new Point(workingArea.Right, workingArea.Bottom));
			// This leaves a 16-unit margin: with a right edge of 1280 and a width of 300, Left is
			// 964.
			Left = point.X - ActualWidth - 16.0;
			double startTop = point.Y;
			// The window starts just below the working area and rises until its bottom edge is 16
			// units above the working area's bottom.
			double endTop = point.Y - ActualHeight - 16.0;
			await Task.Delay(10);
			BeginAnimation(Window.TopProperty, new DoubleAnimation(startTop, endTop, new Duration(new TimeSpan(0, 0, 0, 0, 500))));
			if (Globals.State.Shutdown)
			{
				Timeout = 1000;
			}
			// The timer starts as soon as it is constructed; OnTimeout stops it, so it fires once.
			new DispatcherTimer(new TimeSpan(0, 0, 0, 0, Timeout), DispatcherPriority.Normal, OnTimeout, Dispatcher);
		}

		private void OnTimeout(object sender, EventArgs args)
		{
			// Fires once: fades out over 500 ms, then closes the window.
			((DispatcherTimer)sender).Stop();
			DoubleAnimation doubleAnimation = new DoubleAnimation(1.0, 0.0, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
			doubleAnimation.Completed += delegate
			{
				ForceClose();
			};
			BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
		}

		internal static void Show(string message)
		{
			NotificiationWindow notificiationWindow = new NotificiationWindow();
			if (Globals.State.TestMode)
			{
				notificiationWindow.RunTest();
			}
			else
			{
				notificiationWindow.ShowMessage(message);
			}
		}

		private async void RunTest()
		{
			MainTB.Minimized = false;
			MainTB.Height = 33.0;
			MainTB.FontSize = 16.0;
			MessageTB.Text = Localization.notification_disconnected;
			await Helper.SleepAsync(1);
			// Row and NewPage are screenshot layout options passed on to Test.VisualSnapshot.
			Screenshot("Notification.Disconnect", new PdfParams
			{
				Row = 4
			});
			MessageTB.Text = Localization.notification_connected;
			await Helper.SleepAsync(1);
			Screenshot("Notification.Connected", new PdfParams
			{
				NewPage = false,
				Row = 6
			});
			Test.Finish();
		}
	}
}
