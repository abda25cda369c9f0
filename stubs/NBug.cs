// Small stand-in for the NBug crash reporter package, which no package registry serves.
// Written from the client's calls (App.xaml.cs, ConfigureNBug).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace NBug.Enums
{
	/// <summary>
	/// How the user is told about a crash: None shows nothing, Minimal shows one message box.
	/// </summary>
	public enum UIMode
	{
		None,
		Minimal
	}
}

namespace NBug.Core.Util.Storage
{
	/// <summary>
	/// Folder the crash reports are written into.
	/// </summary>
	public class StoragePath
	{
		internal string Path { get; }

		private StoragePath(string path)
		{
			Path = path;
		}

		public static explicit operator StoragePath(string path)
		{
			return new StoragePath(path);
		}
	}
}

namespace NBug
{
	using NBug.Core.Util.Storage;
	using NBug.Enums;

	public static class Settings
	{
		/// <summary>
		/// When false the handlers do nothing, so the crash goes to the debugger as without the
		/// reporter.
		/// </summary>
		public static bool ReleaseMode { get; set; }

		/// <summary>
		/// When true the reporter also appends what it did (report file, mail results) to
		/// NBug.log in StoragePath.
		/// </summary>
		public static bool WriteLogToDisk { get; set; }

		public static UIMode UIMode { get; set; }

		public static StoragePath StoragePath { get; set; }

		/// <summary>
		/// One dictionary of Key=Value pairs per destination, keys compared without case.
		/// </summary>
		internal static readonly List<Dictionary<string, string>> Destinations = new List<Dictionary<string, string>>();

		/// <summary>
		/// Parses "Key=Value;Key=Value;" into one destination; pairs without '=' are skipped.
		/// </summary>
		public static void AddDestinationFromConnectionString(string connectionString)
		{
			var destination = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var index = pair.IndexOf('=');
				if (index > 0)
				{
					destination[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
				}
			}
			Destinations.Add(destination);
		}
	}

	public static class Handler
	{
		/// <summary>
		/// An unhandled dispatcher exception goes on to the AppDomain handler as well; this keeps
		/// it from being reported twice.
		/// </summary>
		private static Exception lastReported;

		public static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Report(e.ExceptionObject as Exception);
		}

		/// <summary>
		/// e.Handled is left false, so the application ends as it would without the reporter.
		/// </summary>
		public static void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Report(e.Exception);
		}

		private static void Report(Exception exception)
		{
			if (!Settings.ReleaseMode || exception == null || exception == lastReported)
			{
				return;
			}
			lastReported = exception;

			var entry = Assembly.GetEntryAssembly()?.GetName();
			var appName = entry?.Name ?? AppDomain.CurrentDomain.FriendlyName;
			var text = new StringBuilder()
				.AppendLine("Application: " + appName + " " + entry?.Version)
				.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
				.AppendLine("OS: " + Environment.OSVersion)
				.AppendLine("CLR: " + Environment.Version)
				.AppendLine()
				.AppendLine(exception.ToString())
				.ToString();

			string reportFile = null;
			try
			{
				reportFile = Path.Combine(Settings.StoragePath.Path, "Exception_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt");
				File.WriteAllText(reportFile, text);
				WriteLog("Report written to " + reportFile);
			}
			catch (Exception ex)
			{
				reportFile = null;
				WriteLog("Report file not written: " + ex.Message);
			}

			foreach (var destination in Settings.Destinations)
			{
				if (Get(destination, "Type").Equals("Mail", StringComparison.OrdinalIgnoreCase))
				{
					SendMail(destination, appName, text, reportFile);
				}
			}

			if (Settings.UIMode == UIMode.Minimal)
			{
				MessageBox.Show(appName + " has encountered an error and will close. An error report has been created.",
					appName, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Sends the report as the mail body, or as an attachment when UseAttachment=True and the
		/// report file exists. Failures are only logged.
		/// </summary>
		private static void SendMail(Dictionary<string, string> destination, string appName, string text, string reportFile)
		{
			try
			{
				using (var message = new MailMessage())
				using (var client = new SmtpClient(Get(destination, "SmtpServer"), int.Parse(Get(destination, "Port"))))
				{
					message.From = new MailAddress(Get(destination, "From"), Get(destination, "FromName"));
					message.To.Add(Get(destination, "To"));
					message.Subject = appName + " crash report";
					if (Enum.TryParse(Get(destination, "Priority"), true, out MailPriority priority))
					{
						message.Priority = priority;
					}
					if (IsTrue(destination, "UseAttachment") && reportFile != null)
					{
						message.Body = "The crash report is attached.";
						message.Attachments.Add(new Attachment(reportFile));
					}
					else
					{
						message.Body = text;
					}

					client.EnableSsl = IsTrue(destination, "UseSsl");
					if (IsTrue(destination, "UseAuthentication"))
					{
						client.Credentials = new NetworkCredential(Get(destination, "Username"), Get(destination, "Password"));
					}
					client.Send(message);
				}
				WriteLog("Report mailed to " + Get(destination, "To"));
			}
			catch (Exception ex)
			{
				WriteLog("Report not mailed to " + Get(destination, "To") + ": " + ex.Message);
			}
		}

		private static string Get(Dictionary<string, string> destination, string key)
		{
			return destination.TryGetValue(key, out var value) ? value : "";
		}

		private static bool IsTrue(Dictionary<string, string> destination, string key)
		{
			return bool.TryParse(Get(destination, key), out var value) && value;
		}

		private static void WriteLog(string line)
		{
			if (!Settings.WriteLogToDisk)
			{
				return;
			}
			try
			{
				File.AppendAllText(Path.Combine(Settings.StoragePath.Path, "NBug.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
			}
			catch (Exception)
			{
				// The log is a side record; a crash report must not fail because of it.
			}
		}
	}
}
