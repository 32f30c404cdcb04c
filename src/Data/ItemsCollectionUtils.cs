/*
 * Lookups over ItemsCollection: an artefact's piece, an in-app item by its ID, and a unit's number
 * by the ID of the purchase that unlocks it.
 */
namespace Data
{
	public static class ItemsCollectionUtils
	{
		public static Item GetArtefactPieceForArtefact (Item artefact)
		{
			// Compares references rather than IDs, because each piece shares its artefact's ID.
			// Any other item gives null.
			if (artefact == ItemsCollection.Ankh)
				return ItemsCollection.AnkhPiece;
			if (artefact == ItemsCollection.Scarab)
				return ItemsCollection.ScarabPiece;
			if (artefact == ItemsCollection.SacredTablet)
				return ItemsCollection.SacredTabletPiece;
			return null;
		}

		public static IapItem GetIapItem (string iapItemId)
		{
			return System.Array.Find(ItemsCollection.IapItems, it => it.ID == iapItemId);
		}

		public static int GetUnitID (string unitIapItemId)
		{
			UnitItem unit = System.Array.Find(ItemsCollection.Units, it => it.IapItemID == unitIapItemId);
			// Returns -1 when no unit names that purchase ID.
			return unit != null ? unit.ID_INT : -1;
		}
	}
}
