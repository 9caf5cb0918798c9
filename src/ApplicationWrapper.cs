/*
 * Chooses between normal and "_hd" variants of scenes and routes Unity's legacy scene loading
 * calls to the chosen variant. HDAssets reads the "is_hd" player preference once and caches it
 * until ApplyGraphicsSettings clears the cache. The default for that preference comes from
 * IsSmallScreen, and the result also needs IsDeviceHDCompatible to be true. The LoadLevel methods
 * append the "_hd" suffix through _getLevelName, and loadedLevelName removes it again, so callers
 * only ever deal in base scene names.
 */
using System;
using UnityEngine;
using IO = System.IO;
using Application = UnityEngine.Application;

public static class ApplicationWrapper
{
	#region ИНИЦИАЛИЗАЦИЯ СЦЕН

	public static string[] Scenes =
	{
		"Assets/Scenes/LaunchGameScene.unity",
		"Assets/Scenes/ConnectionScene.unity",
		"Assets/Scenes/Lobby.unity",
		"Assets/Scenes/Lobby_0.unity",
		"Assets/Scenes/LoadingScreen.unity",
		"Assets/Scenes/PvpLoadingScreen.unity",
		"Assets/Scenes/Levels/0_01_jungle.unity",
		"Assets/Scenes/Levels/1_01_jungle.unity",
		"Assets/Scenes/Levels/1_02_jungle.unity",
		"Assets/Scenes/Levels/1_03_jungle.unity",
		"Assets/Scenes/Levels/1_04_jungle.unity",
		"Assets/Scenes/Levels/1_05_temple.unity",
		"Assets/Scenes/Levels/1_06_temple.unity",
		"Assets/Scenes/Levels/2_01_wasteland.unity",
		"Assets/Scenes/Levels/2_02_wasteland.unity",
		"Assets/Scenes/Levels/2_03_temple.unity",
		"Assets/Scenes/Levels/2_04_wasteland.unity",
		"Assets/Scenes/Levels/2_05_wasteland.unity",
		"Assets/Scenes/Levels/2_06_wasteland.unity",
		"Assets/Scenes/Levels/3_01_volcano.unity",
		"Assets/Scenes/Levels/3_02_volcano.unity",
		"Assets/Scenes/Levels/3_03_volcano.unity",
		"Assets/Scenes/Levels/3_04_volcano.unity",
		"Assets/Scenes/Levels/3_05_volcano.unity",
		"Assets/Scenes/Levels/3_06_temple.unity",
		"Assets/Scenes/Levels/3_07_temple.unity",
		"Assets/Scenes/Levels_PvP/Level_pvp_02.unity",
		"Assets/Scenes/Levels_PvP/level_pvp_03_Imperium_Outpost.unity",
		"Assets/Scenes/Levels_PvP/level_pvp_04_chaos_waterfall.unity",
		"Assets/Scenes/Levels_Survival/p_arena_5.unity",
		"Assets/Scenes/Levels/4_01_temple.unity",
		"Assets/Scenes/Levels/4_02_temple.unity",
		"Assets/Scenes/Levels/4_03_spaceship.unity",
		"Assets/Scenes/Levels/4_04_jungle.unity",
		"Assets/Scenes/Levels/4_05_wasteland.unity",
		"Assets/Scenes/Levels/4_06_magos_biologis_EXTENDED.unity",
		"Assets/Scenes/Levels/4_07_magos_laboratory.unity",
		"Assets/Scenes/Levels/4_08_entrance.unity",
		"Assets/Scenes/Levels/4_09_descent.unity",
		"Assets/Scenes/Levels/4_10_gates.unity",
		"Assets/Scenes/Levels_PvP/level_pvp_06.unity"
	};

	#endregion
	
	/// <summary>
	/// Cached preference value; it is meaningful only while _useHDAssetsLoaded is true.
	/// </summary>
	private static bool _useHDAssets = false;
	private static bool _useHDAssetsLoaded = false;
	private static Vector3 _smallScreenScale = new Vector3(1.2f, 1.2f, 1.2f);
	
	public static void ApplyGraphicsSettings()
	{
		// Clearing the flag makes the next HDAssets read fetch "is_hd" from PlayerPrefs again, so
		// a changed preference takes effect.
		_useHDAssetsLoaded = false;
	}

	public static bool HDAssets
	{
		get
		{
			if (!_useHDAssetsLoaded)
			{
				// With no stored preference, a small screen defaults to 0 (not HD) and a larger
				// one to 1 (HD).
				_useHDAssets = PlayerPrefs.GetInt("is_hd", IsSmallScreen ? 0 : 1) == 1;
				_useHDAssetsLoaded = true;
			}
			
			// The memory check is evaluated on every read and is not cached, so a stored "is_hd"
			// of 1 still yields false on a low-memory device.
			return _useHDAssets && IsDeviceHDCompatible;
		}
	}

	public static bool IsDeviceHDCompatible
	{
		get
		{
			// SystemInfo.systemMemorySize is in megabytes, so devices with 1.5 GB or less never
			// get HD assets.
			if (SystemInfo.systemMemorySize <= 1536)
			{
				return false;
			}
			
			return true;
		}
	}

	public static bool IsSmallScreen
	{
		get
		{
			// Pixel diagonal divided by dots per inch gives the diagonal in inches. For example,
			// 1920x1080 at 440 dpi gives about 2203 / 440 ≈ 5.0, which counts as small.
			float diagonalPixels = (float)Math.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height);
			float diag = diagonalPixels / Screen.dpi;

			return diag <= 6;
		}
	}
	
	public static bool IsNarrowScreen
	{
		get
		{
			// A 4:3 screen (1.33) counts as narrow, while a 16:9 screen (1.78) does not.
			return (float)Screen.width / (float)Screen.height < 1.6f;
		}
	}

	public static Vector3 SmallScreenScale
	{
		get
		{
			return _smallScreenScale;
		}
	}

	public static void LoadLevel(string name)
	{
		Application.LoadLevel(_getLevelName(name));
	}

	public static AsyncOperation LoadLevelAsync(string name)
	{
		return Application.LoadLevelAsync(_getLevelName(name));
	}

	public static AsyncOperation LoadLevelAdditiveAsync(string name)
	{
		return Application.LoadLevelAdditiveAsync(_getLevelName(name));
	}

	public static string loadedLevelName
	{
		get
		{
			string name = Application.loadedLevelName;
			// The suffix is stripped only while HDAssets is true, so the result depends on the
			// current setting and not on the name alone.
			if (HDAssets && name.EndsWith("_hd"))
			{
				name = name.Substring(0, name.Length - 3);
			}

			return name;
		}
	}

	private static string _getLevelName(string name)
	{
		// For example, "Lobby" becomes "Lobby_hd" when HD is on, but "BundlesLoadingScene" is
		// never suffixed.
		return name + (HDAssets && name != "BundlesLoadingScene" ? "_hd" : string.Empty);
	}
}
