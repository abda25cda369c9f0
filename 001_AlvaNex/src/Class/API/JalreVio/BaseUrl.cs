/*
 * Cycles through Const.ApiUrl: Get returns the current entry, and Switch advances, wrapping to the
 * first.
 */
using static AlvaNex.Class.Globals;

namespace AlvaNex.Class.API.JalreVio
{
	internal class BaseUrl
	{
		private static int index = 0;

		public static string Get()
		{
			return Const.ApiUrl[index];
		}

		public static string Switch()
		{
			index++;
			if (index == Const.ApiUrl.Length)
				index = 0;
			return Get();
		}
	}
}
