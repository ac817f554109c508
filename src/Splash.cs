/*
 * Runs the startup sequence. Start logs version and system details and launches one coroutine.
 * That coroutine reads packed bundles from streaming assets and instantiates the menu, game and
 * helper prefabs from them. It keeps the splash up for at least one second, initializes services,
 * fades the overlay and hands over to the menu before destroying itself. Bundles are cached by
 * lowercased name in _loadedBundles, so a bundle shared by several prefabs, such as main-menu, is
 * read from disk once.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.CrashReportHandler;

public class Splash : Singleton<Splash>
{
	[SerializeField]
	private GameObject _fadeOverlayHolder;

	[SerializeField]
	private bool _loadFromBundles;

	void Start()
	{
		FixAspectRatioCamera.UpdateCanvasScaling(this.gameObject);
		Application.targetFrameRate = 60;

		Debug.Log("WTD Version " + Application.version);
		Debug.Log("Operating System: " + SystemInfo.operatingSystemFamily);
		Debug.Log("Operating System: " + SystemInfo.operatingSystem);

		CleanupEditor();
		StartCoroutine(ShowSplashAndLoad());
	}

	void StartWatch()
	{

	}

	void StopWatch(string action)
	{

	}

	IEnumerator ShowSplashAndLoad()
	{
		float startLoadTime = Time.time;

		var obj = new GameObject("ExternalAppOverrides");
		obj.AddComponent<ExternalAppOverrides>();

		yield return StartCoroutine(CheckLoadGameAssetsFromBundles());

		// Pads the splash to at least one second from the start of loading: a 0.4 second load
		// waits another 0.6, and a 1.5 second load waits none.
		while (Time.time - startLoadTime < 1f)
		{
			yield return null;
		}

		// Runs only after every bundle prefab, including AudioManager, has been instantiated.
		InitPlatformServices();
		Singleton<LocalPlayWebMenu>.Instance.SetupVideoPlayer();

		yield return StartCoroutine(FadeOverlay());
		yield return StartCoroutine(Singleton<LocalPlayWebMenu>.Instance.ShowMenuAfterSplash());
		Destroy(this.gameObject);
	}

	private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();

	IEnumerator FadeOverlay()
	{
		// The child graphics are collected once, and all get the same alpha, falling from 1 to 0
		// over one second.
		var graphics = _fadeOverlayHolder.GetComponentsInChildren<Graphic>();
		float elapsed = 0;
		float time = 1f;
		while (elapsed <= time)
		{
			elapsed += Time.deltaTime;
			for (int i = 0; i < graphics.Length; i++)
			{
				graphics[i].SetAlpha(Mathf.Lerp(1, 0, elapsed / time));
			}


			yield return null;
		}
	}

	IEnumerator CheckLoadGameAssetsFromBundles()
	{
		yield return StartCoroutine(LoadGameAssets());
	}

	IEnumerator LoadGameAssets()
	{
		var dispatcherHolder = new GameObject("UnityMainThreadDispatcher");
		dispatcherHolder.AddComponent<UnityMainThreadDispatcher>();

		// The root stays inactive while its children are instantiated, so their Awake and OnEnable
		// run only when it is activated at the end, after all three groups exist.
		var rootGameObject = new GameObject("MenuAndGameRoot");
		rootGameObject.SetActive(false);

		var prefabHolder = new GameObject("PrefabHolder");
		prefabHolder.AddComponent<PrefabHolder>();

		// This inactive child keeps everything instantiated under the prefab holder inactive in
		// the hierarchy.
		var prefabHolderChild = new GameObject("PrefabHolderChild");
		prefabHolderChild.transform.SetParent(prefabHolder.transform);
		prefabHolderChild.SetActive(false);

		// Only reads the fonts bundle into the cache; no asset is taken from it here.
		GetAssetBundle("fonts");
		yield return null;

		Dictionary<string, string> assetsToLoad = new Dictionary<string, string>()
		{
			{ "InlineSfx", "sfx" },
			{ "AudioMixerManager", "audio-mixer" },
			{ "AudioManager", "audio-manager" },
			{ "AlertDialogue", "modals" },
			{ "FilmGrainAnimation", "film-grain-animation" },
			{ "TwitchManager", "twitch" },
			{ "VideoClipThumbnailHelper", "thumbnails" },
			{ "WhatsNewUi", "main-menu" },
		};

		Dictionary<string, string> topLevelAssets = new Dictionary<string, string>()
		{
			{ "MainMenu", "main-menu" },
			{ "LocalPlayGameManager", "game-manager" },
		};

		Dictionary<string, string> prefabHolderAssets = new Dictionary<string, string>()
		{
			{ "MainMenuSettingsTransition", "main-menu-settings-transition" },
			{ "WaitingForPlayersProjectorUi", "waiting-for-players" },
			{ "TheaterTransitionAnimator", "theater-transition" },
			{ "ResultsScreen", "results"  },
			{ "Credits", "credits"  },
			{ "PauseGame", "modals"  },
			{ "TwitchVoteUi", "twitch"  },
			{ "TwoSecondCountdown", "countdown"  },
		};

		// A null parent places these instances at the scene root.
		yield return StartCoroutine(LoadAssets(assetsToLoad, null));
		yield return StartCoroutine(LoadAssets(topLevelAssets, rootGameObject.transform));
		yield return StartCoroutine(LoadAssets(prefabHolderAssets, prefabHolderChild.transform));

		rootGameObject.SetActive(true);
	}

	/// <summary>
	/// Unload(false) releases each bundle but leaves objects already loaded from it; an exception
	/// on one bundle is ignored, so the rest are still unloaded before the cache is cleared.
	/// </summary>
	void UnloadBundles()
	{
		foreach (var bundle in _loadedBundles)
		{
			try
			{
				Debug.Log("unloading " + bundle.Value.name);
				bundle.Value.Unload(false);
			}
			catch (System.Exception)
			{

			}

		}

		_loadedBundles.Clear();
	}

	/// <summary>
	/// Each entry maps a prefab name to its bundle name. The null yields spread reading, loading
	/// and instantiating over several frames. A prefab missing from its bundle is logged and
	/// skipped.
	/// </summary>
	IEnumerator LoadAssets(Dictionary<string, string> assetsToLoad, Transform parent)
	{
		foreach (var prefabName in assetsToLoad.Keys)
		{
			var bundleName = assetsToLoad[prefabName];

			var bundle = GetAssetBundle(bundleName);

			yield return null;

			StartWatch();
			var obj = bundle != null ? bundle.LoadAsset(prefabName) : null;
			yield return null;

			if (obj == null)
			{
				Debug.LogError("Could not find " + prefabName + " in " + bundleName);
				continue;
			}

			Instantiate(obj, parent);

			StopWatch("instantiate " + prefabName);
			yield return null;
		}
	}

	AssetBundle GetAssetBundle(string bundleName, bool requireCached = false)
	{
		// Lowercasing makes the cache key case-insensitive, so "Main-Menu" and "main-menu" share
		// one entry.
		bundleName = bundleName.ToLower();
		if (_loadedBundles.ContainsKey(bundleName))
		{
			return _loadedBundles[bundleName];
		}

		string path = Application.streamingAssetsPath + "/AssetBundles/" + bundleName;

		StartWatch();

		var bytes = LoadBytesFromFile(path);
		StopWatch("read " + bundleName + " from file");

		StartWatch();
		AssetBundle bundle = AssetBundle.LoadFromMemory(bytes);
		StopWatch("load " + bundleName + " into memory");

		// A failed load is not cached, so a later request reads the file again.
		if (bundle == null)
		{
			Debug.LogError("Bundle " + bundleName + " was null");
			return null;
		}

		_loadedBundles[bundleName] = bundle;

		return bundle;
	}

	static byte[] LoadBytesFromFile(string pathName)
	{
		return File.ReadAllBytes(pathName);
	}

	private void CleanupEditor()
	{

	}

	public void InitPlatformServices()
	{
		SaveDataManager.Instance.Init();
		AchievementManager.Initialize();
		WtdTtsManager.Instance.Init();
		GameBehaviorLogger.Instance.Init();
		AudioManager.Instance.ResetVolumes();

		CrashReportHandler.SetUserMetadata("version", Application.version);
		CrashReportHandler.SetUserMetadata("env", "release");
	}
}
