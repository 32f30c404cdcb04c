// Stand-in for the Soomla plug-in's IStoreAssets: what the game's store sells.
namespace Soomla.Store
{
    public interface IStoreAssets
    {
        PurchasableVirtualItem[] GetItems();
    }
}
