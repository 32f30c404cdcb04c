using System;

using UnityEngine.SceneManagement;

namespace GamePlay {
	/// <summary>
	/// Provides a mechanism to list and access scenes more easily
	/// </summary>
	public static class Scenes {
		/// <summary>
		/// Each value must equal a scene file name without extension, since IsCurrentSceneALevel
		/// compares against the active scene's name. SettingsMenu maps to Settings.unity.
		/// </summary>
		public const string StartUp = "StartUp";
		public const string MainMenu = "MainMenu";
		public const string Shop = "Shop";
		public const string Leaderboard = "Leaderboard";
		public const string SettingsMenu = "Settings";
		public const string Matching = "Matching";
		public const string Tutorial = "Tutorial";
		public const string PlayerInfo = "PlayerInfo";
		public const string NickNameChoose = "NickNameChoose";

		//[LevelReference][1]
		public const string Level1 = "Level1";
		//[LevelReference][2]
		public const string Level2 = "Level2";
		//[LevelReference][3]
		public const string Level3 = "Level3";
		//[LevelReference][4]
		public const string Level4 = "Level4";
		//[LevelReference][5]
		public const string Level5 = "Level5";
		//[LevelReference][6]
		public const string Level6 = "Level6";
		//[LevelReference][7]
		public const string Level7 = "Level7";
		//[LevelReference][8]
		public const string Level8 = "Level8";
		//[LevelReference][9]
		public const string Level9 = "Level9";
		//[LevelReference][10]
		public const string Level10 = "Level10";
		//[LevelReference][11]
		public const string Level11 = "Level11";
		//[LevelReference][12]
		public const string Level12 = "Level12";
		//[LevelReference][13]
		public const string Level13 = "Level13";
		//[LevelReference][14]
		public const string Level14 = "Level14";
		//[LevelReference][15]
		public const string Level15 = "Level15";
		//[LevelReference][16]
		public const string Level16 = "Level16";
		//[LevelReference][17]
		public const string Level17 = "Level17";
		//[LevelReference][18]
		public const string Level18 = "Level18";
		//[LevelReference][19]
		public const string Level19 = "Level19";
		//[LevelReference][20]
		public const string Level20 = "Level20";

		// All scenes in game
		public static string[] AllScenes = {
			StartUp,
			MainMenu,
			Shop,
			Leaderboard,
			SettingsMenu,
			Matching,
			Tutorial,
			PlayerInfo,
			NickNameChoose,
			Level1,
			Level2,
			Level3,
			Level4,
			Level5,
			Level6,
			Level7,
			Level8,
			Level9,
			Level10,
			Level11,
			Level12,
			Level13,
			Level14,
			Level15,
			Level16,
			Level17,
			Level18,
			Level19,
			Level20,
		};

		// All levels in game
		public static string[] AllLevels = {
			Level1,
			Level2,
			Level3,
			Level4,
			Level5,
			Level6,
			Level7,
			Level8,
			Level9,
			Level10,
			Level11,
			Level12,
			Level13,
			Level14,
			Level15,
			Level16,
			Level17,
			Level18,
			Level19,
			Level20,
		};

		/// <summary>
		/// Checks if a scene is a level
		/// </summary>
		/// <returns><c>true</c> if the scene is a level, <c>false</c> otherwise.</returns>
		/// <param name="sceneName">Scene name.</param>
		public static bool IsLevelScene(string sceneName) {
			// Exact, case-sensitive match against AllLevels. A null or unknown name yields false.
			return Array.IndexOf(AllLevels, sceneName) >= 0;
		}

		/// <summary>
		/// Checks if the current active scene is a level
		/// </summary>
		/// <returns><c>true</c> if the active scene is a level, <c>false</c> otherwise.</returns>
		public static bool IsCurrentSceneALevel() {
			// Scene.name is the asset name without folder or extension, e.g. "Level3" for
			// Levels/Level3.unity.
			return IsLevelScene(SceneManager.GetActiveScene().name);
		}

		/// <summary>
		/// Asset paths of every scene. The order differs from AllScenes because Settings,
		/// Leaderboard and Shop are arranged differently, so an index in one array does not match
		/// the same index in the other.
		/// </summary>
		public static string[] GetScenes() {
			// Non-level scenes sit directly under this folder and levels under its Levels
			// subfolder, e.g. Assets/Scenes/Levels/Level1.unity. A new scene needs an entry here
			// as well as a constant and an AllScenes entry.
			const string basePath = "Assets/Scenes/";
			return new[] {
				basePath + "StartUp.unity",
				basePath + "MainMenu.unity",
				basePath + "Settings.unity",
				basePath + "Leaderboard.unity",
				basePath + "Shop.unity",
				basePath + "Matching.unity",
				basePath + "Tutorial.unity",
				basePath + "PlayerInfo.unity",
				basePath + "NickNameChoose.unity",
				basePath + "Levels/Level1.unity",
				basePath + "Levels/Level2.unity",
				basePath + "Levels/Level3.unity",
				basePath + "Levels/Level4.unity",
				basePath + "Levels/Level5.unity",
				basePath + "Levels/Level6.unity",
				basePath + "Levels/Level7.unity",
				basePath + "Levels/Level8.unity",
				basePath + "Levels/Level9.unity",
				basePath + "Levels/Level10.unity",
				basePath + "Levels/Level11.unity",
				basePath + "Levels/Level12.unity",
				basePath + "Levels/Level13.unity",
				basePath + "Levels/Level14.unity",
				basePath + "Levels/Level15.unity",
				basePath + "Levels/Level16.unity",
				basePath + "Levels/Level17.unity",
				basePath + "Levels/Level18.unity",
				basePath + "Levels/Level19.unity",
				basePath + "Levels/Level20.unity",
			};
		}
	}
}
