/*
 * Three quit modes; the zero default is FORCE, not DEFAULT.
 */
namespace AlvaNex.Class
{
	internal enum QuitModifiers
	{
		FORCE,
		RESTART,
		DEFAULT
	}
}
