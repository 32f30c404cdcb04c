/*
 * Purchasable item that pairs a real-currency price with the coins it grants.
 */
namespace Data
{
	public class IapItem : CommonDataItem
	{
		public string StoreDescription;
		public string DescriptionKey;

		public float RealCurrencyPrice;
		public int CoinsGained;

		/// <summary>
		/// The parameters list descKey before storeDesc, which is not the order the fields are
		/// declared in, so callers must follow the parameter order.
		/// </summary>
		public IapItem (string id, string name, string descKey, string storeDesc, float realCurrencyPrice, int coinsGained)
		{
			ID = id;
			Name = name;
			StoreDescription = storeDesc;
			DescriptionKey = descKey;
			RealCurrencyPrice = realCurrencyPrice;
			CoinsGained = coinsGained;
		}
	}
}
