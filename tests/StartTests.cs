// J1, J2, J16: the start from build index 0 (Splash), the title menu's buttons pressed with the controller, the debug console.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

public class StartTests
{
	/// <summary>
	/// Each action is pressed and then the engine steps once, so the actions land on separate
	/// frames in the given order.
	/// </summary>
	internal static void Press(params string[] actions)
	{
		foreach (var a in actions) { Commands.Press(a); Engine.Step(); }
	}

	/// <summary>
	/// True only when the named object exists, carries a MenuButtonGroup and that group is enabled;
	/// the null-conditional turns a missing object into false instead of an exception.
	/// </summary>
	internal static bool Ready(string groupObject)
		=> Engine.Find(groupObject, false)?.GetComponent<MenuButtonGroup>() is MenuButtonGroup g && g.enabled;

	internal static bool TitleMenuUp() => Ready("MenuOptions");

	/// <summary>
	/// The save sits in a subfolder named after the signed-in Steam ID, so reads and writes must
	/// happen under the same Steam user.
	/// </summary>
	internal static string SavePath(string folder) => Path.Combine(folder, SteamUser.GetSteamID().ToString(), "save_data.sav");

	internal static WtdSaveData ReadSave(string folder)
	{
		using var stream = File.OpenRead(SavePath(folder));
		return (WtdSaveData)new BinaryFormatter().Deserialize(stream);
	}

	internal static void WriteSave(string folder, WtdSaveData data)
	{
		// File.Create does not make missing folders, so the Steam-ID folder is made first; an
		// existing save is overwritten.
		Directory.CreateDirectory(Path.GetDirectoryName(SavePath(folder)));
		using var stream = File.Create(SavePath(folder));
		new BinaryFormatter().Serialize(stream, data);
	}

	[Fact]
	public void SplashLoadsTheBundlesAndHandsOverToTheTitleMenuAfterItsVideo()
	{
		Play.Start();
		// A local function, queried again on each poll, because the title video player may not
		// exist yet when the wait begins.
		VideoPlayer Title() => Engine.FindAll<VideoPlayer>().FirstOrDefault(v => v.url.EndsWith("title.mp4"));
		Assert.True(Play.Until(() => Title()?.isPlaying == true));
		var video = Title();
		long frame = 0;
		// Keeps the highest frame seen while waiting, since by the time the menu is up the video
		// may have moved on or stopped.
		Assert.True(Play.Until(() => { frame = System.Math.Max(frame, video.frame); return TitleMenuUp(); }, 15));
		Assert.True(frame >= 192);  // the menu rises with the video
		Assert.Null(Play.Find<Splash>());
		// Superset: all four labels must be on screen, and other texts may be too.
		Assert.Superset(new HashSet<string> { "START GAME", "OPTIONS", "DISCORD", "QUIT" }, Play.Texts.ToHashSet());
		Assert.NotNull(Play.Find<LocalPlayWebGameManager>());
		Assert.NotNull(Play.Find<TwitchManager>());
		Assert.Empty(Play.Errors);

		File.WriteAllText(Path.Combine(Play.UseStreamingAssetsCopy(), "AssetBundles", "thumbnails"), "");  // a damaged bundle: the rest still load
		Play.Start();
		bool up = Play.Until(TitleMenuUp, 15);
		// Cleared before the asserts, so a failing assert cannot skip the reset.
		System.Environment.SetEnvironmentVariable("STREAMING_ASSETS_PATH", null);
		Assert.True(up && Play.Find<Splash>() == null);
		// Only lines starting with Exception fail this run; other log lines are allowed.
		Assert.DoesNotContain(Play.Log, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void WhatsNewShowsForAnOlderSaveUntilAButtonIsPressed()
	{
		var old = new WtdSaveData();
		old.settings.lastSeenWhatsNewVersion = 1;
		// A new GUID folder per run keeps this save apart from other tests and earlier runs.
		var folder = Path.Combine(Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		WriteSave(folder, old);
		Play.Start(null, folder);
		Assert.True(Play.Until(() => WhatsNewUi.Instance?.enabled == true, 15));
		Assert.False(TitleMenuUp());
		Press("MenuLeft");
		Assert.True(Play.Until(TitleMenuUp));
		Assert.Null(Play.Find<WhatsNewUi>());
		// Read back from disk: dismissing must store the current version in the save file, not
		// only in memory.
		Assert.Equal(WhatsNewUi.WHATS_NEW_VERSION, ReadSave(folder).settings.lastSeenWhatsNewVersion);

		Play.Start(null, folder);
		bool shown = false;
		// shown latches any poll in which the popup was enabled, so even a brief appearance before
		// the menu comes up fails the check.
		Assert.True(Play.Until(() => { shown |= WhatsNewUi.Instance?.enabled == true; return TitleMenuUp(); }, 15));
		Assert.False(shown);
	}

	[Fact]
	public void TitleMenuButtonsOpenOptionsDiscordQuitAndStartTheGame()
	{
		Play.Start();
		Assert.True(Play.Until(TitleMenuUp, 15));
		Press("MenuDown", "MenuConfirm");
		Assert.True(Play.Until(() => Ready("TopLevelMenu")));
		Assert.False(Play.Find<GameSettingsPanelTransition>().GetComponent<Animator>().enabled);  // OpenComplete ran
		Press("MenuBack");
		Assert.True(Play.Until(TitleMenuUp));
		Assert.Null(Play.Find<OptionsMenu>());

		// Back leaves OPTIONS selected, so each later MenuDown, MenuConfirm pair reaches the next
		// button.
		Press("MenuDown", "MenuConfirm");
		Assert.Equal("https://discord.gg/exampleinvite", Engine.LastOpenedURL);
		Press("MenuDown", "MenuConfirm");
		Assert.True(Engine.QuitRequested);
		Engine.QuitRequested = false;  // the player would end here; the test goes on to the last button

		Press("MenuDown", "MenuConfirm");
		// The game counts as started once the manager's state is anything but Inactive.
		Assert.True(Play.Until(() => !Play.Find<LocalPlayWebGameManager>().GetGameState().Equals(LocalPlayWebGameManager.GameState.Inactive)));
		Assert.Null(Play.Find<LocalPlayWebMenu>());
	}

	[Fact]
	public void DebugConsoleMirrorsTheLogWithErrorsInRedAndTogglesAndClears()
	{
		Play.Start();
		Engine.Step();
		Debug.LogError("console check");
		var console = Play.Find<DebugConsole>();
		var canvas = console.GetComponentInChildren<Canvas>();
		var text = console.GetComponentInChildren<TMPro.TMP_Text>();
		// Errors get a red colour tag and ordinary log lines a white one.
		Assert.Contains("<color=#FF0000>console check", text.text);
		Assert.Contains("<color=#FFFFFF>WTD Version", text.text);
		// Hidden at start, yet it has already collected both lines.
		Assert.False(canvas.enabled);
		Press("ClearDebugConsole");
		Assert.NotEmpty(text.text);  // clears only while shown
		Press("ShowDebugConsole");
		Assert.True(canvas.enabled);
		Assert.Contains(text.text, Play.Texts);
		Press("ClearDebugConsole");
		Assert.Equal("", text.text);
		Press("ShowDebugConsole");
		Assert.False(canvas.enabled);
		SceneManager.LoadScene(0);  // the console is destroyed with its scene
		Engine.Step();
		Debug.Log("after the load");
		// The text component kept from before the reload must no longer receive log lines.
		Assert.DoesNotContain("after the load", text.text);
	}
}
