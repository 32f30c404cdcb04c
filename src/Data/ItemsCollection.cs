/*
 * Holds the fixed shop catalogue as static read-only items: power-ups, extra slots, features,
 * artefacts and their pieces, in-app purchases and playable units. Static initializers run in the
 * order they are written. Each array, and each field that reads another item's ID, must therefore
 * stay below the items it uses, or it would see null.
 */
namespace Data
{
	public static class ItemsCollection
	{
		/// <summary>
		/// Power-up IDs are the PowerupId numbers written as strings, so Tnt gets "1" and Matches
		/// gets "5".
		/// </summary>
		public static readonly Item Tnt = new Item(((int)PowerupId.AddPoints).ToString(), "TNT", "shop.powerup.tnt", 200, string.Empty);
		public static readonly Item Trampoline = new Item(((int)PowerupId.ChestBox).ToString(), "Trampoline", "shop.powerup.trampoline", 150, string.Empty);
		public static readonly Item Slime = new Item(((int)PowerupId.GiftBox).ToString(), "Slime", "shop.powerup.slime", 150, string.Empty);
		public static readonly Item Superpil = new Item(((int)PowerupId.InfiniteTime).ToString(), "Superpil", "shop.powerup.superpil", 250, string.Empty);
		public static readonly Item Matches = new Item(((int)PowerupId.SubTimeOpponent).ToString(), "Matches", "shop.powerup.matches", 100, string.Empty);

		public static readonly Item[] Powerups = { Tnt, Trampoline, Slime, Superpil, Matches };

		/// <summary>
		/// Has an empty ID and a price of 0, unlike the numbered slots in Extensions.
		/// </summary>
		public static readonly Item NewSlot = new Item(string.Empty, "NewSlot", "shop.newslot", 0, string.Empty);

		/// <summary>
		/// Slot IDs run from "2" to "5" and the price rises by 250 each time. All four slots share
		/// one description key.
		/// </summary>
		public static readonly Item[] Extensions =
		{
			new Item("2", "Slot2", "shop.popup.buyslot", 250, string.Empty),
			new Item("3", "Slot3", "shop.popup.buyslot", 500, string.Empty),
			new Item("4", "Slot4", "shop.popup.buyslot", 750, string.Empty),
			new Item("5", "Slot5", "shop.popup.buyslot", 1000, string.Empty)
		};

		public static readonly FeatureItem Whip = new FeatureItem("0", "Whip", 0, 0);
		public static readonly FeatureItem Jump = new FeatureItem("1", "Jump", 1, 0);
		public static readonly FeatureItem Climb = new FeatureItem("2", "Climb", 2, 0);

		/// <summary>
		/// Artefact IDs come from ArtefactId, so Ankh is "0", Scarab is "1" and SacredTablet is
		/// "2".
		/// </summary>
		public static readonly Item Ankh = new Item(((int)ArtefactId.Ankh).ToString(), "Ankh", "shop.artefact.ankh", 1000, string.Empty);
		public static readonly Item Scarab = new Item(((int)ArtefactId.Scarab).ToString(), "Scarab", "shop.artefact.scarab", 1000, string.Empty);
		public static readonly Item SacredTablet = new Item(((int)ArtefactId.Block).ToString(), "SacredTablet", "shop.artefact.sacred-tablet", 1000, string.Empty);

		public static readonly Item[] Artefacts = { Ankh, Scarab, SacredTablet };

		/// <summary>
		/// Each piece reuses its artefact's ID, so an ID alone cannot tell a piece from its
		/// artefact. ItemsCollectionUtils therefore maps an artefact to its piece by reference.
		/// </summary>
		public static readonly Item AnkhPiece = new Item(Ankh.ID, "AnkhPiece", "shop.artefact.ankh-piece", 100, string.Empty);
		public static readonly Item ScarabPiece = new Item(Scarab.ID, "ScarabPiece", "shop.artefact.scarab-piece", 100, string.Empty);
		public static readonly Item SacredTabletPiece = new Item(SacredTablet.ID, "SacredTabletPiece", "shop.artefact.sacred-tablet-piece", 100, string.Empty);

		public static readonly IapItem ChangeNickName = new IapItem("change_nickname", "ChangeNickName", "shop.iap.change-nickname", "Change your nickname", 0.99f, 0);
		public static readonly IapItem UnlockLayla = new IapItem("unlock_layla", "UnlockLayla", "shop.iap.unlock-layla", "Unlock Layla", 1.99f, 0);
		public static readonly IapItem UnlockDwayne = new IapItem("unlock_dwayne", "UnlockDwayne", "shop.iap.unlock-dwayne", "Unlock Dwayne", 1.99f, 0);

		/// <summary>
		/// The coin packs carry their coin count as the last argument, and the three unlock items
		/// carry 0. IapItemsStore turns only items with coins gained into currency packs.
		/// </summary>
		public static readonly IapItem[] IapItems =
		{
			ChangeNickName,
			UnlockLayla,
			UnlockDwayne,
			new IapItem("coins_pack_1", "CoinsPack1", "shop.iap.coins-pack-1", "1000 coins", 0.99f, 1000),
			new IapItem("coins_pack_2", "CoinsPack2", "shop.iap.coins-pack-2", "2500 coins", 1.99f, 2500),
			new IapItem("coins_pack_3", "CoinsPack3", "shop.iap.coins-pack-3", "7000 coins", 4.99f, 7000),
			new IapItem("coins_pack_4", "CoinsPack4", "shop.iap.coins-pack-4", "15000 coins", 9.99f, 15000)
		};

		/// <summary>
		/// A unit that can be bought names the ID of its in-app item, which
		/// ItemsCollectionUtils.GetUnitID searches for. AJ has no such item and no coin price.
		/// </summary>
		public static readonly UnitItem[] Units =
		{
			new UnitItem("0", "AJ", 0, string.Empty, string.Empty),
			new UnitItem("1", "Layla", 2000, UnlockLayla.ID, string.Empty),
			new UnitItem("2", "Dwayne", 2000, UnlockDwayne.ID, string.Empty)
		};
	}
}
