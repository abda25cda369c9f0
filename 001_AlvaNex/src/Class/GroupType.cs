/*
 * Group kinds; recommended, favorite and recent also have EMPTY_ variants.
 */
namespace AlvaNex.Class
{
	internal enum GroupType
	{
		RECOMMENDED,
		EMPTY_RECOMMENDED,
		FAVORITE,
		EMPTY_FAVORITE,
		LOCATIONS,
		RECENT,
		EMPTY_RECENT
	}
}
