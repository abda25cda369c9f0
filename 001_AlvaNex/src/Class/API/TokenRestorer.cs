using AlvaNex.Class.API.JalreVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Markup;
using AlvaNex.Resources.Localization;
using Task = System.Threading.Tasks.Task;

namespace AlvaNex.Class.API
{
    /// <summary>
    /// Callback to restore token when 401 was returned
    /// </summary>
    public delegate Task<bool> TokenRestorer();
}
