using AlvaNex.Globals;
using AlvaNex.Pages.Main.Menu;
using System.Windows;

namespace AlvaNex.Pages.Main
{
	/// <summary>
	/// Pages of the main window.
	/// </summary>
	public enum MainPages
	{
		HOME,
		LOCATIONS,
		MENU
	}
}
