/*
 * Adds a unit number and a cool-down to the base ID and Name; the base default constructor runs
 * first, and its empty strings are then replaced.
 */
namespace Data
{
	public class FeatureItem : CommonDataItem
	{
		public int Cool_Down;
		public int Unit;

		public FeatureItem (string id, string name, int unit, int coolDown)
		{
			Name = name;
			ID = id;
			Unit = unit;
			Cool_Down = coolDown;
		}
	}
}
