using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AlvaNex.Class
{
	internal static class Cultures
	{
		/// <summary>
		/// Language of the resources built into the executable itself.
		/// </summary>
		private const string NeutralCode = "en";

		/// <summary>
		/// The neutral language first, then each culture whose satellite folder beside the
		/// executable holds the translated resources, e.g. "de\AlvaNex.resources.dll".
		/// </summary>
		public static List<LanguageItem> GetAvailableLanguages()
		{
			var assembly = Assembly.GetExecutingAssembly();
			string folder = Path.GetDirectoryName(assembly.Location);
			string satellite = assembly.GetName().Name + ".resources.dll";

			var languages = new List<LanguageItem> { Item(new CultureInfo(NeutralCode)) };
			foreach (string directory in Directory.GetDirectories(folder))
			{
				string code = Path.GetFileName(directory);
				if (code != NeutralCode && File.Exists(Path.Combine(directory, satellite)))
					languages.Add(Item(new CultureInfo(code)));
			}
			return languages;
		}

		public static bool IsCultureCode(string code)
		{
			return GetAvailableLanguages().Any(_language => _language.Code == code);
		}

		/// <summary>
		/// The culture after code in GetAvailableLanguages: the first for null (no culture yet),
		/// null after the last or for an unknown code.
		/// </summary>
		public static string GetNextCulture(string code)
		{
			var codes = GetAvailableLanguages().Select(_language => _language.Code).ToList();
			int index = codes.IndexOf(code);
			return ((index < 0 && code != null) || index + 1 == codes.Count) ? null : codes[index + 1];
		}

		private static LanguageItem Item(CultureInfo culture)
		{
			return new LanguageItem { Code = culture.Name, Title = Helper.FirstToUpper(culture.NativeName) };
		}
	}
}
