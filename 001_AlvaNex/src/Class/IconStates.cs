/*
 * Two-value icon state; OFF is the zero default.
 */
namespace AlvaNex.Class
{
	internal enum IconStates
	{
		OFF,
		ON
	}
}
