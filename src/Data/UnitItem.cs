/*
 * A playable unit's entry: its coin price and the ID of the in-app item that can unlock it, all
 * set once through the constructor.
 */
namespace Data
{
	public class UnitItem : CommonDataItem
	{
		public int CoinsPrice;
		public string IapItemID;
		public string VideoID;

		public UnitItem (string id, string name, int coinsPrice, string iapItemId, string videoId)
		{
			ID = id;
			Name = name;
			CoinsPrice = coinsPrice;
			IapItemID = iapItemId;
			VideoID = videoId;
		}
	}
}
