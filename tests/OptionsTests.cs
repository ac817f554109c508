// J3–J7: the Options sub-menus changed with the controller as a user does, saved on Back, read back at the next start
// and applied; then the save migration and the volume-to-dB rules.
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static StartTests;

public class OptionsTests
{
	static SaveDataGameSettings Settings => SaveDataManager.Instance.GetGameSettings();

	// From the title menu: Options, then the sub-menu at that place of the top level (Gameplay, Streaming, Audio, Video).
	static void OpenOptions(int index, string subMenu)
	{
		// The title menu gets 15 seconds to appear; every navigation step below asserts that it
		// reached its menu, so a wrong press fails here instead of in a later value check.
		Assert.True(Play.Until(TitleMenuUp, 15));
		Press("MenuDown", "MenuConfirm");
		Assert.True(Play.Until(() => Ready("TopLevelMenu")));
		// The top level is walked by counting MenuDown presses from its first entry, so index 2
		// presses twice and lands on Audio.
		for (int i = 0; i < index; i++) Press("MenuDown");
		Press("MenuConfirm");
		Assert.True(Play.Until(() => Ready(subMenu)));
	}

	/// <summary>
	/// Every test that checks values after a restart calls this first, because the settings are
	/// written when the sub-menu is left; waiting for TopLevelMenu makes sure that step has run
	/// before Play.Start throws the world away.
	/// </summary>
	static void Back()
	{
		Press("MenuBack");
		Assert.True(Play.Until(() => Ready("TopLevelMenu")));
	}

	/// <summary>
	/// Reads the private `_mixer` field of the first live T through reflection, then one exposed
	/// mixer parameter; GetFloat's success flag is ignored, so the assert that follows is the only
	/// check on the value.
	/// </summary>
	static float Db<T>(string param) where T : class
	{
		var mixer = (AudioMixer)typeof(T).GetField("_mixer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Play.Find<T>());
		mixer.GetFloat(param, out var value);
		return value;
	}

	[Fact]
	public void AudioVolumesGoToTheMixersInDecibelsAndComeBackAtTheNextStart()
	{
		var folder = Play.Start();
		OpenOptions(2, "AudioMenu");
		Press("MenuLeft", "MenuLeft");                                       // master 10 -> 8
		Press("MenuDown", "MenuDown", "MenuDown", "MenuDown", "MenuDown");   // dub volume
		Press(Enumerable.Repeat("MenuLeft", 10).ToArray());                  // 10 -> 0
		Press("MenuDown", "MenuDown", "MenuConfirm");                        // native speech on
		Back();
		// Master step 8 becomes 20·log10(0.8) ≈ -1.938 dB, compared to three decimals.
		Assert.Equal(20 * Mathf.Log10(0.8f), Db<AudioManager>("MasterVolume"), 3);
		// A dub volume of 0 is expected at -80 dB on this mixer, not the -144 that
		// LinearToDecibel(0) returns in the last test.
		Assert.Equal(-80f, Db<AudioMixerManager>("DubVolume"));

		// Same save folder, so the new run reads the file written by Back.
		Play.Start(null, folder);
		Assert.True(Play.Until(TitleMenuUp, 15));
		Assert.Equal((8, 0, true), (Settings.masterVolume, Settings.dubVolume, Settings.useNativeTts));
		Assert.Equal(20 * Mathf.Log10(0.8f), Db<AudioManager>("MasterVolume"), 3);
		// After the restart the master volume must also reach the AudioMixerManager's mixer, not
		// only the AudioManager's.
		Assert.Equal(20 * Mathf.Log10(0.8f), Db<AudioMixerManager>("MasterVolume"), 3);
		Assert.Equal(-80f, Db<AudioMixerManager>("DubVolume"));
	}

	[Fact]
	public void VideoOptionsSetTheScreenAndTheSubtitlesAreSaved()
	{
		// A known full-screen 1920×1080 start is what makes "the next smaller resolution" come out
		// as 1280×720 below.
		Screen.SetResolution(1920, 1080, true);
		var folder = Play.Start();
		OpenOptions(3, "VideoMenu");
		Press("MenuConfirm");                              // full screen off
		Press("MenuDown", "MenuDown", "MenuConfirm");      // dub subtitles off
		Press("MenuDown", "MenuLeft", "MenuConfirm");      // the next smaller resolution
		Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
		Back();

		Play.Start(null, folder);
		Assert.True(Play.Until(TitleMenuUp, 15));
		// All subtitles stay on: the first Confirm in the Video menu toggled full screen, and only
		// the dub subtitles were turned off.
		Assert.Equal((true, false), (Settings.showAllSubtitles, Settings.showDubSubtitles));
		// The screen is set back so later tests start from the same resolution.
		Screen.SetResolution(1920, 1080, true);
	}

	[Fact]
	public void GameplayOptionsAreSavedAndShownAgainAtTheNextStart()
	{
		var folder = Play.Start();
		OpenOptions(0, "GameplayMenu");
		Press("MenuRight");                                // rounds 5 -> 6
		Press("MenuDown", "MenuRight");                    // dub time 45 -> 60
		Press("MenuDown", "MenuLeft");                     // vote time 30 -> 15
		Press("MenuDown", "MenuRight");                    // profanity filter None -> Moderate
		Press("MenuDown", "MenuConfirm");                  // negative voice-over off
		Press("MenuDown", "MenuDown", "MenuDown", "MenuConfirm");  // ranked voting on
		Back();

		Play.Start(null, folder);
		// The menu is opened again after the restart so its labels are built from the loaded save.
		OpenOptions(0, "GameplayMenu");
		var s = Settings;
		Assert.Equal((6, 60, 15, ProfanityFilterType.Moderate, false, true),
			(s.numberOfRounds, s.enterDubTime, s.voteTime, s.profanityFilterType, s.negativeVo, s.allowRankedVoting));
		// Nine labels are listed against the six values set above; the profanity filter's Moderate
		// is shown as SOME.
		Assert.Equal(new[] { "6", "60", "15", "SOME", "OFF", "OFF", "OFF", "ON", "ON" },
			Engine.Find("GameplayMenu", false).GetComponentsInChildren<MenuOption>().Select(o => o.GetComponent<TMPro.TMP_Text>().text));
		Assert.Contains(AudioManager.Instance.GetCreditScrollClip().name, new[] { "credits_1", "credits_3", "credits_9" });  // the credits' positive lines only
	}

	[Fact]
	public void StreamingOptionsAndTheModerationModalAreSaved()
	{
		var folder = Play.Start();
		OpenOptions(1, "StreamingMenu");
		Press("MenuDown", "MenuConfirm");                                 // hide room code on
		Press("MenuDown", "MenuDown", "MenuDown", "MenuConfirm");         // moderation on: its modal opens
		Assert.True(Play.Until(() => Ready("ModerationModal")));
		// Opening the modal already holds a password in the settings and puts it on screen.
		string shown = Settings.moderationPassword;
		Assert.Contains(shown, Play.Texts);
		Press("MenuConfirm");                                             // a new password
		// The new password must be exactly five digits.
		Assert.Matches("^[0-9]{5}$", Settings.moderationPassword);
		Assert.Contains(Settings.moderationPassword, Play.Texts);
		Press("MenuDown", "MenuConfirm");                                 // the website
		// Engine records the last address handed to it instead of opening it, so the moderation
		// website's address can be compared.
		Assert.Equal("https://game.example/mod", Engine.LastOpenedURL);
		Press("MenuBack");
		Assert.True(Play.Until(() => Ready("StreamingMenu")));
		Press("MenuDown", "MenuDown", "MenuConfirm");                     // Twitch integration: its modal opens
		Assert.True(Play.Until(() => Ready("TwitchIntegrationModal")));
		Press("MenuBack");
		Assert.True(Play.Until(() => Ready("StreamingMenu")));
		// Taken after the modal has closed, so the restart check compares against the regenerated
		// password, not the first one shown.
		string password = Settings.moderationPassword;
		Back();

		Play.Start(null, folder);
		Assert.True(Play.Until(TitleMenuUp, 15));
		Assert.Equal((true, true, password), (Settings.hideRoomCode, Settings.moderationEnabled, Settings.moderationPassword));
		Assert.True(Settings.AllowModerator());
	}

	[Fact]
	public void SaveLivesInTheSteamUsersFolderWithGamesAchievementsAndStats()
	{
		var folder = Play.Start();
		Assert.True(Play.Until(TitleMenuUp, 15));
		SaveDataManager.Instance.CompletedGame();
		// CompletedGame writes the save file at once: reading it straight from the folder already
		// gives a count of 1, with no Back step.
		Assert.Equal(1, ReadSave(folder).completedGameCount);
		Assert.True(AchievementManager.IsAchievementUnlocked(Achievement.COMPLETED_FIRST_GAME));
		Assert.True(SteamUserStats.GetStat(Stat.TOTAL_GAMES.ToString(), out int total) && total >= 1);
		Play.Wait(0.1f);  // the achievement manager stores the stats on its next frame

		Play.Start(null, folder);
		Assert.True(Play.Until(TitleMenuUp, 15));
		Assert.Equal(1, SaveDataManager.Instance.GetSaveData().completedGameCount);
		Assert.True(AchievementManager.IsAchievementUnlocked(Achievement.COMPLETED_FIRST_GAME));
		SaveDataManager.Instance.CompletedGame();  // unlocks nothing new: the stat alone is stored
		Play.Wait(0.1f);
		Play.Start(null, folder);
		// A total of 2 shows that the second CompletedGame stored its stat even though it unlocked
		// nothing.
		Assert.True(Play.Until(TitleMenuUp, 15) && SteamUserStats.GetStat(Stat.TOTAL_GAMES.ToString(), out total) && total == 2);

		System.Environment.SetEnvironmentVariable("STEAM_USER_ID", "76561190000000002");  // another user: nothing unlocked
		Play.Start(null, folder);
		// The result is kept until the variable has been unset again, so a failing assert cannot
		// leave the other user in place for later tests.
		bool up = Play.Until(TitleMenuUp, 15);
		System.Environment.SetEnvironmentVariable("STEAM_USER_ID", null);
		Assert.True(up && !AchievementManager.IsAchievementUnlocked(Achievement.COMPLETED_FIRST_GAME));
	}

	// An older save (lower showUpdatedOptionsVersion) takes the new options' values once; the options set afterwards stay.
	[Theory]
	[InlineData(1, true, 120, 45)]
	[InlineData(2, true, 90, 60)]
	[InlineData(4, true, 90, 60)]
	public void OlderSavesAreMigratedOnce(int version, bool extendedInputTime, int dubTime, int voteTime)
	{
		var old = new WtdSaveData();
		old.settings.showUpdatedOptionsVersion = version;
		old.settings.extendedInputTime = extendedInputTime;
		(old.settings.enterDubTime, old.settings.voteTime, old.settings.dubVolume, old.settings.showDubSubtitles) = (90, 60, 3, false);
		(old.settings.profanityFilterType, old.settings.badWordFilter) = (ProfanityFilterType.Unknown, true);
		// The folder is made here, not by Play.Start, so the old save exists before the first
		// start reads it.
		var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests", System.Guid.NewGuid().ToString("N"));
		WriteSave(folder, old);
		// Latin1 maps each byte to one char and back, so the rest of the file survives the text
		// replace unchanged.
		var latin1 = System.Text.Encoding.Latin1;  // a save from before profanityFilterType: the field is not in it
		System.IO.File.WriteAllText(SavePath(folder), System.IO.File.ReadAllText(SavePath(folder), latin1).Replace("profanityFilterType", "profanityFilterTypX"), latin1);
		Play.Start(null, folder);
		Assert.True(Play.Until(TitleMenuUp, 15));
		var s = Settings;
		// Below version 4 the dub volume goes from 3 to 10 and dub subtitles come back on; in
		// these cases only version 1 also sees the dub and vote times change, to 120 and 45.
		bool migrated = version < 4;
		// Strict is expected in all three cases, with the profanityFilterType field missing and
		// badWordFilter set.
		Assert.Equal((dubTime, voteTime, migrated ? 10 : 3, migrated, ProfanityFilterType.Strict),
			(s.enterDubTime, s.voteTime, s.dubVolume, s.showDubSubtitles, s.profanityFilterType));
		// A change made after the migration must survive the next start; for versions 1 and 2 a
		// second migration would put the dub volume back to 10.
		s.dubVolume = 4;
		SaveDataManager.Instance.Save();

		Play.Start(null, folder);
		Assert.True(Play.Until(TitleMenuUp, 15));
		Assert.Equal(4, Settings.dubVolume);
	}

	[Theory]
	[InlineData(11, 0f)]
	[InlineData(5, -6.0206f)]
	[InlineData(0, -144f)]
	public void VolumeStepsBecomeDecibels(int volume, float db)
	{
		// Step 5 gives 20·log10(0.5) ≈ -6.0206, so steps scale out of 10; step 11 expects 0 dB
		// rather than 20·log10(1.1) ≈ 0.83, so the result is capped at 0.
		Assert.Equal(db, AudioManager.LinearToDecibel(volume), 3);
	}
}
