/*
 * A shop entry with a localization key for its description, a price and a video ID, all set once
 * through the constructor.
 */
namespace Data
{
	public class Item : CommonDataItem
	{
		public string DescriptionKey;
		public float Price;
		public string VideoID;

		public Item (string id, string name, string descKey, float price, string videoId)
		{
			ID = id;
			Name = name;
			DescriptionKey = descKey;
			Price = price;
			VideoID = videoId;
		}
	}
}
