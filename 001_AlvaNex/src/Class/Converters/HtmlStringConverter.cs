/*
 * Fills the TextBlock passed as values[0] with inlines built from the template in values[1].
 * Java-style %N$s placeholders take values[N+1]. The text is then split into plain pieces, <br>
 * markers and <a> elements, which become a Run, a LineBreak and a Hyperlink. Convert returns null,
 * because its result is the change to the TextBlock. The static Format does only the placeholder
 * step, with 1-based indices.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace AlvaNex.Class.Converters
{
	public class HtmlStringConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(values[0] is System.Windows.Controls.TextBlock textBlock))
				return "";

			textBlock.Inlines.Clear();
			string template = values[1] as string;
			if (template == null)
				return "";

			// Insert values to template
			Regex rgx = new Regex(@"%(\d)\$s");
			// Matches come from the unchanged template, so the replacements do not disturb the
			// loop; "%0$s" takes values[1], and a missing or non-string value gives "".
			for (Match match = rgx.Match(template); match.Success; match = match.NextMatch())
			{
				int index = int.Parse(match.Groups[1].Value);
				string escapedText = (index + 1) >= values.Length ? "" : values[index + 1] as string;
				template = template.Replace(match.Value, escapedText ?? "");
			}

			var stringsList = new List < string >{ template };

			// Example: "a<br>b" becomes ["a","<br>","b"], and the tail is examined on the next
			// pass of the loop.
			for (int i = 0; i < stringsList.Count; i++)
				if (stringsList[i].Contains("<br>"))
					SplitList(stringsList, ref i, "<br>");

			// The lazy pattern takes the first anchor in each piece; any anchor after it stays in
			// the tail and is found on a later pass.
			Regex rg = new Regex(@"<a.*?</a>");
			for (int i = 0; i < stringsList.Count; i++)
			{
				Match match = rg.Match(stringsList[i]);
				if (match.Success)
					SplitList(stringsList, ref i, match.Value);
			}

			foreach (var line in stringsList)
			{
				// Only an empty template, or one whose values are all empty, gives an empty piece.
				if (line.Length == 0 || line[0] != '<')
				{
					textBlock.Inlines.Add(line);
				}
				else if (line == "<br>")
				{
					textBlock.Inlines.Add(new LineBreak());
				}
				else if (line[1] == 'a')
				{
					// Needs a single-quoted href: "<a href='u'>Site</a>" gives the URI "u" and the
					// link text "Site".
					Regex rgxLink = new Regex(@"href.*?=.*?'(.*?)'.*>(.*?)<");
					Match matchLink = rgxLink.Match(line);
					if (matchLink.Success)
					{
						var link = new Hyperlink(new Run(matchLink.Groups[2].Value))
						{
							NavigateUri = new Uri(matchLink.Groups[1].Value)
						};
						link.RequestNavigate += Hyperlink_RequestNavigate;
						textBlock.Inlines.Add(link);
					}
				}
			}

			return null;
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			try
			{
				// Opens the link outside the app; any failure is ignored.
				Process.Start(((Hyperlink)sender).NavigateUri.ToString());
			}
			catch
			{
			}
		}

		/// <summary>
		/// Splits list[index] into head, splitter and tail, and leaves index on the splitter so the
		/// caller's i++ moves to the tail; with an empty head the element becomes the splitter
		/// itself.
		/// </summary>
		private void SplitList(List<string> list, ref int index, string splitter)
		{
			int i = list[index].IndexOf(splitter);
			string tail = list[index].Substring(i + splitter.Length);
			if (!string.IsNullOrEmpty(tail))
				list.Insert(index + 1, tail);
			string head = list[index].Substring(0, i);
			if (!string.IsNullOrEmpty(head))
			{
				list[index] = head;
				list.Insert(index + 1, splitter);
				index++;
			}
			else
				list[index] = splitter;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		///<summary>
		/// Simple implementation of the string.Format for java formats in the form of %1$s
		///</summary>
		public static string Format(string template, List<object> values)
		{
			Regex rgx = new Regex(@"%(\d)\$s");
			for (Match match = rgx.Match(template); match.Success; match = match.NextMatch())
			{
				int index = int.Parse(match.Groups[1].Value);
				// 1-based: "%1$s" takes values[0]; an index past Count or a null value gives "".
				string escapedText = index > values.Count ? "" : values[index - 1]?.ToString();
				template = template.Replace(match.Value, escapedText ?? "");
			}
			return template;
		}
	}
}
