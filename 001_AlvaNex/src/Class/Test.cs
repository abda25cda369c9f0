/*
 * Drives a screenshot test mode from the start-up arguments. Holding Ctrl or passing only "test"
 * opens an interactive TestWindow from Start; "test <path> <culture> [cultures...]" or "test
 * <path> all <culture>" makes a per-culture folder and a PdfRender and sets Run. VisualSnapshot
 * renders WPF visuals to PNG and appends them to that PDF, Finish saves it and restarts, and
 * Restart relaunches the program for the next culture and exits. The pdf field is set only on the
 * automated path, so the snapshot, AddPage and Finish calls need Init to have taken it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlvaNex.Pages;
using AlvaNex.UserControls;
using AlvaNex.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using PdfSharp.Drawing;

namespace AlvaNex.Class
{
	internal class Test
	{
		public static bool Run = false;

		public static string Path { get; set; } = "C:/Temp/Screenshots";
		public static bool All { get; internal set; } = false;

		public static List<string> Languages { get; internal set; } = new List<string>();
		public static string CultureCode { get; private set; }
		public static System.Globalization.CultureInfo Culture => new System.Globalization.CultureInfo(CultureCode);
		static PdfRender pdf = null;
		static string culturePath = null;

		internal static void Init(StartupEventArgs e)
		{
			Globals.State.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				Globals.State.TestMode = true;
			else
			{
				// Only when Ctrl is not held are arguments read.
				if (e.Args.Length > 0)
				{
					if (e.Args[0] == "test")
					{
						// One argument starts interactive mode, two leave test mode off, and three
						// or more start an automated run.
						switch (e.Args.Length)
						{
							case 1:
								Globals.State.TestMode = true;
								break;
							case 2:
								return;
							default:
								Path = e.Args[1];
								if (e.Args[2] == "all")
								{
									// The "all" form needs exactly four arguments: test, path, all
									// and the starting culture.
									if (e.Args.Length != 4)
										return;
									All = true;
									CultureCode = e.Args[3];
								}
								else
								{
									CultureCode = e.Args[2];
									// Each further code is checked; an invalid one returns before
									// TestMode is set, so the app starts normally.
									for (int i = 3; i < e.Args.Length; i++)
									{
										string code = e.Args[i];
										if (!Cultures.IsCultureCode(code))
											return;
										Languages.Add(code);
									}
								}
								if (!Cultures.IsCultureCode(CultureCode))
									return;
								culturePath = Path + "/" + CultureCode;
								if (!AppDataPath.CreateDirectory(culturePath))
									return;
								var filename = Path + "/" + "Windows." + Globals.State.Version + "." + CultureCode + ".pdf";
								var properties = String.Format("JalreVio VPN for Windows v{0}, {1}, {2}", Globals.State.Version, CultureCode, DateTime.Today);
								pdf = new PdfRender(filename, properties);

								Globals.State.TestMode = true;
								Run = true;
								break;
						}

					}
				}
			}
		}

		internal static bool Start()
		{
			if (!Globals.State.TestMode)
				return false;

			if (!Run)
			{
				var f = new TestWindow();
				f.Show();
			}
			return true;
		}

		internal static void Finish()
		{
			pdf.Save();
			Helper.RestartApp();
		}

		public static bool Restart(QuitModifiers modifier = QuitModifiers.RESTART)
		{
			// Only a plain restart in test mode is taken over; any other quit returns false for
			// normal handling.
			if (modifier != QuitModifiers.RESTART || !Globals.State.TestMode)
				return false;

			Log.Debug("Test mode restart");
			string next = null;
			if (!All)
			{
				// Passes the queue on: "test P en de fr" gives CultureCode en and Languages de fr;
				// the restart runs with "de fr", then "fr", and then the empty queue leaves next
				// null and the run ends.
				if (Languages.Count > 0)
					next = Languages.Aggregate((_prev, _next) => _prev + " " + _next);
			}
			else
				next = Cultures.GetNextCulture(CultureCode);
			
			if (next != null)
			{
				var all = All ? " all" : "";
				Log.Debug("Restart application with locale" + all + " " + next);
				(Application.Current as App).PrepareToRestart();
				// Rebuilds the Init argument shape, e.g. "test "C:/Temp/Screenshots" all fr" or
				// "test "C:/Temp/Screenshots" de fr"; the quotes keep a path with spaces whole.
				var args = "test \"" + Path + "\"" + all + " " + next;
				Process.Start(Application.ResourceAssembly.Location, args);
			}
			else
				Log.Debug("Test finished");

			Environment.Exit(0);
			return true;
		}

		public static void VisualSnapshot(Visual element, string filename, PdfParams param = null)
		{
			if (element == null || String.IsNullOrEmpty(filename))
				return;

			if (param == null)
				param = new PdfParams();

			// Bounds are in device-independent units; rendering at 96 DPI makes one unit one
			// pixel, with fractions truncated by the casts.
			Rect bounds = VisualTreeHelper.GetDescendantBounds(element);
			// An open Popup reports empty bounds because its content lives in a separate window,
			// so its child is measured instead.
			if (bounds.IsEmpty && element is Popup)
			{
				element = (element as Popup).Child as Grid;
				bounds = VisualTreeHelper.GetDescendantBounds(element);
			}

			RenderTargetBitmap rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);
			DrawingVisual dv = new DrawingVisual();
			using (DrawingContext dc = dv.RenderOpen())
				dc.DrawRectangle(new VisualBrush(element), null, new Rect(new Point(), bounds.Size));
			rtb.Render(dv);

			PngBitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(rtb));

			using (var fileStream = new MemoryStream())
			{
				// The new page is added before the image so the image lands on it.
				if (param.NewPage)
					pdf.AddPage(param);
				encoder.Save(fileStream);
				pdf.AddImage(XImage.FromStream(fileStream), param);
			}
		}

		public static void PopupSnapshot(string tag, string filename, PdfParams param = null)
		{
			var popup = GetPopupWindow(tag);
			VisualSnapshot(popup?.Child, filename, param);
		}
		
		public static Popup GetPopupWindow(string tag)
		{
			// Returns the first open popup whose Tag text equals the tag, or null.
			return GetOpenPopups().Where(_popup => tag == _popup.Tag?.ToString()).FirstOrDefault();
		}

		static IEnumerable<Popup> GetOpenPopups()
		{
			// Each open popup shows its content in its own HwndSource; the root visual's logical
			// parent there is the Popup.
			return PresentationSource.CurrentSources
				.OfType<HwndSource>()
				.Select(h => h.RootVisual)
				.OfType<FrameworkElement>()
				.Select(f => f.Parent)
				.OfType<Popup>()
				.Where(p => p.IsOpen);
		}

		public static void AddPage(PdfParams param)
		{
			pdf.AddPage(param);
		}
	}
}
