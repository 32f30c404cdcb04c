namespace Data
{
	// The ids of the five power-ups in ItemsCollection (Tnt, Trampoline, Slime, Superpil, Matches in that order).
	public enum PowerupId
	{
		AddPoints = 1,
		ChestBox = 2,
		GiftBox = 3,
		InfiniteTime = 4,
		SubTimeOpponent = 5
	}
}
