/*
 * Log levels numbered in declared order, from DISABLED 0 to DEBUG 4.
 */
namespace AlvaNex.Class
{
	internal enum LogLevel
	{
		DISABLED,
		ERROR,
		WARNING,
		INFO,
		DEBUG
	}
}
