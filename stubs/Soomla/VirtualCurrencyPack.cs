// Stand-in for the Soomla plug-in's VirtualCurrencyPack: once paid, the balance of its currency grows by its amount.
namespace Soomla.Store
{
    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        readonly int _currencyAmount;
        readonly string _currencyItemId;

        public VirtualCurrencyPack(string name, string itemId, int currencyAmount, string currencyItemId) : base(name, itemId)
        {
            _currencyAmount = currencyAmount;
            _currencyItemId = currencyItemId;
        }

        internal override void Give()
        {
            StoreInventory.Give(_currencyItemId, _currencyAmount);
        }
    }
}
