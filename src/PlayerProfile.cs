/*
 * Holds a player profile whose fields are serialized under short JSON names. It stores coins,
 * counts for three artefact kinds, the lists of collected pieces for each kind, powerups and
 * units. The update methods route by item id to the matching list or count and log ids they don't
 * recognise. Two factory methods build identical default profiles and set the static Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using LeopotamGroup.Serialization;
using UnityEngine;
using Object = System.Object;

public class PlayerProfile
{
	[JsonName("nin")] public string Nickname;
	[JsonName("cty")] public string City;
	[JsonName("cry")] public string Country;
	[JsonName("cns")] public int Coins;
    [JsonName("ap")] public List<int> AnkhPieces;
    [JsonName("stp")] public List<int> SacredTabletPieces;
    [JsonName("scp")] public List<int> ScarabPieces;
    [JsonName("ak")] public int Ankhes;
    [JsonName("st")] public int SacredTablets;
    [JsonName("sb")] public int Scarabs;
    [JsonName("pus")] public List<int> Powerups;
    [JsonName("eqp")] public List<int> EquippedPowerups;
	[JsonName("nes")] public int NewSlots;
	[JsonName("chs")] public int Chances;
	[JsonName("aut")] public int ActiveUnit;
    [JsonName("uts")] public List<int> Units;
	[JsonName("ecs")] public int EarnedCoins;
	[JsonName("cmn")] public int CompetitionNumber;
    /// <summary>
    /// Set by both factory methods.
    /// </summary>
    public static PlayerProfile Current = null;

	//Methods
	public int[] GetUsedPieces(int artefactId)
	{
	    // ArtefactId.Block maps to the sacred tablet pieces. The result is a new array, and an
	    // unknown id returns null.
	    if (artefactId == (int) (ArtefactId.Ankh))
	        return AnkhPieces.ToArray();

	    if (artefactId == (int) (ArtefactId.Scarab))
	        return ScarabPieces.ToArray();

	    if (artefactId == (int) (ArtefactId.Block))
	        return SacredTabletPieces.ToArray();

	    return null;
	}

	public void UpdateArtefactData(int pieceID, int count, int[] pieces)
	{
        // Matches piece ids from ItemsCollection, not ArtefactId values.
        if (pieceID == ItemsCollection.AnkhPiece.ID_INT) {
			// Builds a new list from pieces, so later changes to the caller's array don't show
			// through.
			AnkhPieces = new List<int>(pieces);
			// A count of -1 leaves the stored count as it is; UpdatePiecesArray relies on this.
			if (count != -1) {
				Ankhes = count;
			}
		} else if (pieceID == ItemsCollection.ScarabPiece.ID_INT) {
			ScarabPieces = new List<int>(pieces);
			if (count != -1)
			{
				Scarabs = count;
			}
		} else if (pieceID == ItemsCollection.SacredTabletPiece.ID_INT) {
			SacredTabletPieces = new List<int>(pieces);
			if (count != -1)
			{
				SacredTablets = count;
			}
		}
		else
		{
			Debug.Log("Not found pieceID = " + pieceID);
		}
	}

	public void UpdatePiecesArray(int artefactID, int [] pieces)
	{
		// The id is matched against the piece ids in UpdateArtefactData.
		UpdateArtefactData(artefactID, -1, pieces);
	}

    public void UpdateArtefactsCount(int artefactID, int count)
    {
        // Matches the whole-artefact ids (Ankh, Scarab, SacredTablet), not the piece ids.
        if (artefactID == ItemsCollection.Ankh.ID_INT) {
			Ankhes = count;
		} else if (artefactID == ItemsCollection.Scarab.ID_INT)
		{
			Scarabs = count;
		} else if (artefactID == ItemsCollection.SacredTablet.ID_INT)
		{
			SacredTablets = count;
		}
		else
		{
			Debug.Log("Not found artefactID = " + artefactID);
		}
    }

	public static PlayerProfile CreateOfflineMatchInstance()
	{
		PlayerProfile information = new PlayerProfile();
		// All five powerups are owned and all five are equipped.
		information.Powerups = new List<int>(new[] { (int)PowerupId.AddPoints, (int)PowerupId.ChestBox, (int)PowerupId.GiftBox, (int)PowerupId.InfiniteTime, (int)PowerupId.SubTimeOpponent });
		information.EquippedPowerups = new List<int>(new[] { (int)PowerupId.AddPoints, (int)PowerupId.ChestBox, (int)PowerupId.GiftBox, (int)PowerupId.InfiniteTime, (int)PowerupId.SubTimeOpponent });
		information.AnkhPieces = new List<int>(new int[] { 0, 3 }); 
		information.SacredTabletPieces = new List<int>(new int[] { 0, 3 }); 
		information.ScarabPieces = new List<int>(new int[] { 0, 2 }); 
		information.ActiveUnit = 0;
		// new int[1] gives a list holding one unit, id 0.
		information.Units = new List<int>(new int[1]);
		information.Coins = 800;
		information.NewSlots = 1;

		Current = information;
		Debug.Log("================= OFFLINE MATCH PLAYER PROFILE CREATED =====================");
		return information;
	}

	/// <summary>
	/// Builds the same default values as CreateOfflineMatchInstance; only the log message differs.
	/// </summary>
	public static PlayerProfile CreatePlayerInfoInstance()
	{
		PlayerProfile information = new PlayerProfile();
		information.Powerups = new List<int>(new[] { (int)PowerupId.AddPoints, (int)PowerupId.ChestBox, (int)PowerupId.GiftBox, (int)PowerupId.InfiniteTime, (int)PowerupId.SubTimeOpponent });
		information.EquippedPowerups = new List<int>(new[] { (int)PowerupId.AddPoints, (int)PowerupId.ChestBox, (int)PowerupId.GiftBox, (int)PowerupId.InfiniteTime, (int)PowerupId.SubTimeOpponent });
		information.AnkhPieces = new List<int>(new int[] { 0, 3 }); 
		information.SacredTabletPieces = new List<int>(new int[] { 0, 3 }); 
		information.ScarabPieces = new List<int>(new int[] { 0, 2 }); 
		information.ActiveUnit = 0;
		information.Units = new List<int>(new int[1]);
		information.Coins = 800;
		information.NewSlots = 1;

		Current = information;
		Debug.Log("================= OFFLINE PLAYER INFO PROFILE CREATED =====================");
		return information;
	}
}
