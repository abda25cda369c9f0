/*
 * Fills an AppKill collection with running programs found by a WMI Win32_Process query, one entry
 * per distinct executable path. A process is skipped if it is the shell or this program, has no
 * file on disk, is already listed or in AppKillList, or has the same icon as svchost.exe. The
 * svchost icon is captured from the first svchost.exe met, and entries added before that with the
 * same icon are removed then. An exception inside the per-process body just skips that process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.IO;
using System.Management;
using System.Drawing;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AlvaNex.Class
{
	internal class ProcessList
	{
		public static void InitAppList(ref ObservableCollection<AppKill> list)
		{
			string query = "SELECT * FROM Win32_Process";
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			using (ManagementObjectCollection collection = searcher.Get())
			{
				var processes = collection.Cast<ManagementObject>().Select(x => new
				{
					Id = (uint)x["ProcessId"],
					Name = (string)x["Name"],
					Path = (string)x["ExecutablePath"],
				});

				// Stays null until the first svchost.exe is reached; IsFilterOut fills it through
				// the ref.
				Bitmap svchost = null;
				foreach (var _process in processes)
				{
					try
					{
						if (_process.Name == "explorer.exe" || _process.Name == AppDomain.CurrentDomain.FriendlyName)
							continue;
						// ExecutablePath can be null when it can't be read; File.Exists returns
						// false for null, so such processes are dropped.
						if (File.Exists(_process.Path))
						{
							// Several processes of one executable still yield a single entry.
							if ((from _app in list where _app.Path == _process.Path select _app).Count() > 0 || AppKillList.Instance.Contains(_process.Path))
								continue;

							using Icon ico = Icon.ExtractAssociatedIcon(_process.Path);
							var bitmap = ico.ToBitmap();
							// Returns true for every svchost.exe, so those processes are never
							// listed themselves.
							if (IsFilterOut(bitmap, "svchost.exe", ref svchost, _process.Name, ref list))
								continue;

							if (Helper.CompareBitmapsFast(svchost, bitmap))
								continue;

							var icon = Imaging.CreateBitmapSourceFromHIcon(ico.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
							var name = GetProcessName((int)_process.Id);
							list.Add(new AppKill { Name = name, Path = _process.Path, Icon = icon });
						}
					}
					catch { }
				}
			}
		}
		/// <summary>
		/// Returns false for any other name and true for the named one; on the first match it
		/// stores the bitmap and removes listed entries with the same icon, iterating a copy so
		/// removal is allowed.
		/// </summary>
		static bool IsFilterOut(Bitmap bitmap, string appName, ref Bitmap icon, string name, ref ObservableCollection<AppKill> list)
		{
			if (name != appName)
				return false;

			if (icon != null)
				return true;

			icon = bitmap;
			foreach (AppKill item in list.ToList())
			{
				var _bitmap = Helper.BitmapFromSource(item.Icon);
				if (Helper.CompareBitmapsFast(icon, _bitmap))
					list.Remove(item);
			}
			return true;
		}

		static string GetProcessName(int pid)
		{
			System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(pid);
			string title = process.MainWindowTitle;
			if (!string.IsNullOrEmpty(title))
			{
				// Takes the text after the last " - ", e.g. "Report - Editor" gives "Editor"; a
				// title with nothing after it, or no title, falls back to the process name.
				int index = title.LastIndexOf(" - ");
				if (index == -1)
					return title;
				var name = title.Substring(index + 3);
				if (name.Length > 0)
					return name;
			}
			return Helper.FirstToUpper(process.ProcessName);
		}
	}
}
