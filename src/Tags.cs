using System;
using GamePlay;
using UnityEngine;

/// <summary>
/// Provides the list of tags used in the game
/// </summary>
public static class Tags {
	#region Assets

	//[TagReference][0]
	public const string StairsMetal1m = "stairs1m_metal";
	//[TagReference][1]
	public const string StairsStone1m = "stairs1m_stone";
	//[TagReference][2]
	public const string StairsWood1m = "stairs1m_wood";
	//[TagReference][3]
	public const string StairsMetal2m = "stairs2m_metal";
	//[TagReference][4]
	public const string StairsStone2m = "stairs2m_stone";
	//[TagReference][5]
	public const string StairsWood2m = "stairs2m_wood";
	//[TagReference][6]
	public const string LadderMetal = "ladder_metal";
	//[TagReference][7]
	public const string LadderWood = "ladder_wood";
	//[TagReference][8]
	public const string LadderTopWood = "ladder_top_wood";
	//[TagReference][9]
	public const string LadderBottomWood = "ladder_bottom_wood";
	//[TagReference][10]
	public const string LadderTopMetal = "ladder_top_metal";
	//[TagReference][11]
	public const string LadderBottomMetal = "ladder_bottom_metal";
	//[TagReference][12]
	public const string PlatformWood1mHalfm = "platform_wood_1m_.5m";
	//[TagReference][13]
	public const string PlatformMetal1mHalfm = "platform_metal_1m_.5m";
	//[TagReference][14]
	public const string PlatformStone1mHalfm = "platform_stone_1m_.5m";
	//[TagReference][15]
	public const string PlatformWood1m1m = "platform_wood_1m_1m";
	//[TagReference][16]
	public const string PlatformMetal1m1m = "platform_metal_1m_1m";
	//[TagReference][17]
	public const string PlatformStone1m1m = "platform_stone_1m_1m";
	//[TagReference][18]
	public const string PlatformWood2m1m = "platform_wood_2m_1m";
	//[TagReference][19]
	public const string PlatformMetal2m1m = "platform_metal_2m_1m";
	//[TagReference][20]
	public const string PlatformStone2m1m = "platform_stone_2m_1m";
	//[TagReference][21]
	public const string PlatformWood2mHalfm = "platform_wood_2m_.5m";
	//[TagReference][22]
	public const string PlatformMetal2mHalfm = "platform_metal_2m_.5m";
	//[TagReference][23]
	public const string PlatformStone2mHalfm = "platform_stone_2m_.5m";
	//[TagReference][24]
	public const string BlockBrick = "block_brick";
	//[TagReference][25]
	public const string BlockMetal = "block_metal";
	//[TagReference][26]
	public const string BlockStone = "block_stone";
	//[TagReference][27]
	public const string BlockWood = "block_wood";
	//[TagReference][28]
	public const string CowboyPlayer = "cowboy_character";
	//[TagReference][29]
	public const string SpawnPoint = "SpawnPoint";
	//[TagReference][30]
	public const string MainCamera = "MainCamera";

	#endregion

	#region Groups

	/// <summary>
	/// Checks if a tag represents a block. The tags list is inside this class
	/// </summary>
	/// <returns><c>true</c>, if block was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsBlock(string tag) {
		// All lookups in this class are exact, case-sensitive string matches. A null tag matches
		// nothing.
		return Array.IndexOf(blocks, tag) >= 0;
	}

	/// <summary>
	/// Checks if a tag represents a wood item. The tags list is inside this class.
	/// General wood items are: 
	/// 1. wood tiles. ex: block_wood(check this class for the names) blocks, 1m_W, 2m_W platforms and ladder_wood, ladder_bottom_wood and ladder_top_wood ladders 
	/// </summary>
	/// <returns><c>true</c>, if wood was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsWood(string tag) {
		// Wood covers wood platforms, ladders including both ends, stairs and the wood block. A
		// null tag falls through to the last comparison and returns false.
		return 
			Array.IndexOf(woodPlatforms, tag) >= 0 ||
			Array.IndexOf(woodLadders, tag) >= 0 ||
			Array.IndexOf(woodStairs, tag) >= 0 ||
			tag == BlockWood;
	}

	/// <summary>
	/// Checks if a tag represents a stairs item. This includes all registered stairs types.
	/// </summary>
	/// <returns><c>true</c>, if stairs was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsStairs(string tag) {
		// True for any of the six stairs tags, 1 m or 2 m, of every material.
		return IsStairs1M(tag) || IsStairs2M(tag);
	}

	/// <summary>
	/// Checks if a tag represents a 1 meter stairs item. This includes all registered stairs types.
	/// </summary>
	/// <param name="tag">Tag.</param>
	/// <returns></returns>
	public static bool IsStairs1M(string tag) {
		return Array.IndexOf(stairs1m, tag) >= 0;
	}

	/// <summary>
	/// Checks if a tag represents a 2 meter stairs item. This includes all registered stairs types.
	/// </summary>
	/// <param name="tag">Tag.</param>
	/// <returns></returns>
	public static bool IsStairs2M(string tag) {
		return Array.IndexOf(stairs2m, tag) >= 0;
	}

	/// <summary>
	/// Checks if a tag represents a ladder item. This includes all registered ladders
	/// </summary>
	/// <returns><c>true</c>, if ladder was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsLadder(string tag) {
		// The ladders list also holds the top and bottom pieces, so this is true for ladder ends
		// as well.
		return Array.IndexOf(ladders, tag) >= 0;
	}

	/// <summary>
	/// Checks if a tag represents a ladder end item( ladder_bottom_* or ladder_top_* ). This includes all registed ladders
	/// </summary>
	/// <returns><c>true</c>, if ladder was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsLadderEnds(string tag) {
		// True only for the four end pieces, never for the plain ladder tags.
		return IsLadderBottom(tag) || IsLadderTop(tag);
	}

	/// <summary>
	/// Checks if a tag represents a platform item. This includes all registed types of platforms.
	/// </summary>
	/// <returns><c>true</c>, if platform was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsPlatform(string tag) {
		return Array.IndexOf(platforms, tag) >= 0;
	}

	/// <summary>
	/// Check if a given item is made of metal(platforms,stairs,ladders) or not
	/// </summary>
	/// <param name="tag">Tag.</param>
	/// <returns></returns>
	public static bool IsMetal(string tag) {
		// Blocks are not checked here, so IsMetal(BlockMetal) is false while IsWood(BlockWood) is
		// true.
		return 
			Array.IndexOf(metalPlatforms, tag) >= 0 ||
			Array.IndexOf(metalStairs, tag) >= 0 ||
			Array.IndexOf(metalLadders, tag) >= 0;
	}

	/// <summary>
	/// Checks if a tag represents a ladder bottom end item( ladder_bottom_*  ). This includes all registed ladders
	/// </summary>
	/// <returns><c>true</c>, if ladder was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsLadderBottom(string tag) {
		return Array.IndexOf(laddersBottoms, tag) >= 0;
	}

	/// <summary>
	/// Checks if a tag represents a ladder end item( ladder_top_*). This includes all registed ladders
	/// </summary>
	/// <returns><c>true</c>, if ladder was ised, <c>false</c> otherwise.</returns>
	/// <param name="tag">Tag.</param>
	public static bool IsLadderTop(string tag) {
		return Array.IndexOf(laddersTops, tag) >= 0;
	}

	#endregion

	#region Logic

	/// <summary>
	/// Find a tagged object in the current level and returns the first occurrence of the specified type in its components
	/// </summary>
	/// <param name="tag">Tag.</param>
	/// <typeparam name="T">The type of component</typeparam>
	/// <returns></returns>
	public static T FindComponentOfTag<T>(string tag) where T:Component {
		// FindWithTag throws if the tag is not defined in the project's Tag Manager. It finds only
		// active objects and returns an unspecified one when several share the tag.
		var gameObject = GameObject.FindWithTag(tag);
		if (gameObject == null) {
			return null;
		}
		// This is also null when the object exists but has no T component.
		return gameObject.GetComponent<T>();
	}

	#endregion
	#region privateVariables

	/// <summary>
	/// Built only from const values, so field declaration order does not affect their contents.
	/// </summary>
	private static string[] blocks = {
		BlockBrick,
		BlockMetal,
		BlockStone,
		BlockWood,
	};

	/// <summary>
	/// Includes the end pieces. laddersBottoms, laddersTops, metalLadders and woodLadders are all
	/// subsets of this list.
	/// </summary>
	private static string[] ladders = {
		LadderMetal,
		LadderWood,
		LadderTopWood,
		LadderBottomWood,
		LadderTopMetal,
		LadderBottomMetal
	};
	private static string[] stairs1m = {
		StairsMetal1m,
		StairsStone1m,
		StairsWood1m,
	};
	private static string[] stairs2m = {
		StairsMetal2m,
		StairsStone2m,
		StairsWood2m,
	};
	/// <summary>
	/// Every platform tag. The metal and wood lists are subsets, and stone platforms have no
	/// material list of their own.
	/// </summary>
	private static string[] platforms = {
		PlatformWood1mHalfm,
		PlatformMetal1mHalfm,
		PlatformStone1mHalfm,
		PlatformWood1m1m,
		PlatformMetal1m1m,
		PlatformStone1m1m,
		PlatformWood2m1m,
		PlatformMetal2m1m,
		PlatformStone2m1m,
		PlatformWood2mHalfm,
		PlatformMetal2mHalfm,
		PlatformStone2mHalfm,
	};
	/// <summary>
	/// A new tag must be added both to its kind list and to the matching material list, or the
	/// material checks miss it.
	/// </summary>
	private static string[] metalPlatforms = {
		PlatformMetal1mHalfm,
		PlatformMetal1m1m,
		PlatformMetal2m1m,
		PlatformMetal2mHalfm,
	};
	private static string[] metalLadders = {
		LadderMetal,
		LadderTopMetal,
		LadderBottomMetal,
	};
	private static string[] metalStairs = {
		StairsMetal1m,
		StairsMetal2m,
	};
	private static string[] woodPlatforms = {
		PlatformWood1mHalfm,
		PlatformWood1m1m,
		PlatformWood2m1m,
		PlatformWood2mHalfm,
	};
	private static string[] woodLadders = {
		LadderWood,
		LadderTopWood,
		LadderBottomWood,
	};
	private static string[] woodStairs = {
		StairsWood1m,
		StairsWood2m,
	};
	/// <summary>
	/// Only wood and metal ladders exist, so each end list has exactly one entry per material.
	/// </summary>
	private static string[] laddersBottoms = {
		LadderBottomMetal,
		LadderBottomWood,
	};
	private static string[] laddersTops = {
		LadderTopWood,
		LadderTopMetal,
	};
	#endregion
}
