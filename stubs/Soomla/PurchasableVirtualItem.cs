// Stand-in for the Soomla plug-in's PurchasableVirtualItem: an item sold on the market; once paid, its own balance grows by one.
namespace Soomla.Store
{
    public class PurchasableVirtualItem : SoomlaEntity<PurchasableVirtualItem>
    {
        public PurchasableVirtualItem(string name, string itemId) : base(name, itemId) { }

        public string ItemId { get { return ID; } }

        internal virtual void Give()
        {
            StoreInventory.Give(ItemId, 1);
        }
    }
}
