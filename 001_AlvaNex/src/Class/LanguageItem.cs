/*
 * A language code paired with its display title.
 */
using Newtonsoft.Json;
using System.Windows;

namespace AlvaNex.Class
{
    public class LanguageItem
    {
        public string Code { get; set; }
        public string Title { get; set; }
    }
}
