/*
 * Runs developer scenes one at a time and checks what each shows, logs, saves or plays. Each test
 * starts a scene with Play.Start, then moves time on with Play.Wait, Play.Until or Engine.Step and
 * acts as a user would through Commands and Input. The assertions read Play.Texts, Play.Log and
 * Play.Errors, or components found in the scene. Two helpers reach into scene objects: Field reads
 * a private field, and On fetches a component from a named object. Several tests run more than one
 * scene in sequence, and J21 passes a save directory back to Play.Start to reopen the same data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Crosstales.RTVoice;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

public class DeveloperScenesTests
{
	/// <summary>
	/// Reads a private instance field by reflection on the runtime type. GetField gives null for a
	/// wrong name, or for a field private to a base class, and the GetValue call then throws
	/// NullReferenceException. J24 uses it for _mixer and _receivedAudio.
	/// </summary>
	internal static T Field<T>(object target, string name)
		=> (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

	/// <summary>
	/// Finds the object by name and returns its component of type T. If no object has that name,
	/// GetComponent is called on null and throws.
	/// </summary>
	static T On<T>(string objectName) where T : Component => Engine.Find(objectName, false).GetComponent<T>();

	[Fact]
	public void J21_ClipReviewPlaysClipsWithStaticAndKeepsRatingsAcrossStarts()
	{
		// The directory returned here holds the review save, and it is handed back to Play.Start
		// below to reopen the same data.
		var dir = Play.Start("ClipReview");
		Play.Wait(2);  // CowboyChef's dub line runs from 1.0 s to 3.5 s
		Assert.Contains("(Dub line) [Missing Audio]", Play.Texts);
		Assert.True(On<AudioSource>("StaticAudioSource").isPlaying);
		// The review scene's own AudioSource stays at volume 0 while static covers the missing
		// dub.
		Assert.Equal(0, Play.Find<ClipReview>().GetComponent<AudioSource>().volume);
		Commands.Click("_goodButton");
		Commands.Click("_srtIssueToggle");
		Commands.Type("_freeformInput lip sync late");
		// Moving to the next clip writes the rating just made into wtd_clip_review.json: the Good
		// click is expected to store approval 3, alongside the toggle and the typed note.
		Input.Press(KeyCode.RightArrow);
		Play.Wait(0.1f);
		Assert.Contains("\"srtIssue\":true,\"approval\":3,\"text\":\"lip sync late\"", File.ReadAllText(Path.Combine(dir, "wtd_clip_review.json")));

		Play.Start("ClipReview", dir);  // the rated clip is sorted last: Left from the first wraps to it
		// The tally counts the one clip rated in the first run, which shows that the save was
		// reloaded.
		Assert.Contains("Reviewed 1 of 8\nGood Count: 1\nMeh Count: 0\nDitch Count: 0\n", Play.Texts);
		Input.Press(KeyCode.LeftArrow);
		Play.Wait(0.1f);
		Assert.Contains("CowboyChef_0_33_05-m-1.00-3.5.mp4", Play.Texts);
		Assert.True(On<UnityEngine.UI.Toggle>("_srtIssueToggle").isOn);
		Assert.Equal("lip sync late", On<TMPro.TMP_InputField>("_freeformInput").text);
		Assert.Empty(Play.Errors);

		Console.SetIn(new StringReader("wait 2\nclick _clipTimingOffToggle\ntype _freeformInput too dark\nquit\n"));  // the start program: a flag and a note are saved at quit
		Program.Main(new[] { "ClipReview" });
		// The saved entry has srtIssue false and approval 0, so the note lands on a clip other
		// than the one rated above.
		Assert.Contains("\"clipTimingOff\":true,\"srtIssue\":false,\"approval\":0,\"text\":\"too dark\"", File.ReadAllText(Path.Combine(dir, "wtd_clip_review.json")));
	}

	/// Speech through WtdTtsManager in each mode (saved setting useNativeTts): the scene's line lasts its real length
	/// on the chosen back end.
	[Theory]
	[InlineData("TtsTest", true)]
	[InlineData("CloudTtsTest", false)]
	public void J22_SceneSpeaksThroughTheChosenBackEnd(string scene, bool native)
	{
		Play.Start(scene);
		// The setting is changed after the scene starts, so the back end is evidently chosen when
		// speech begins and not at load.
		SaveDataManager.Instance.GetGameSettings().useNativeTts = native;
		var tts = WtdTtsManager.Instance;
		Assert.True(Play.Until(tts.IsSpeaking, 5));
		// Speaker reports speaking only when the native back end is in use; cloud speech leaves it
		// idle.
		Assert.Equal(native, Speaker.Instance.isSpeaking);
		float start = Time.time;
		// The wait ends when speech stops or when the scene logs "Log: 2". The elapsed time must
		// then fall between 0.5 and 5 s, so a line that ends at once fails.
		Assert.True(Play.Until(() => !tts.IsSpeaking() || Play.Log.Contains("Log: 2"), 10));  // CloudTtsTest goes straight on
		Assert.InRange(Time.time - start, 0.5f, 5f);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void J22_CloudReplyIsDecodedIntoThePlayedClip()
	{
		Play.Start("TtsAudioClipTest");  // cloud speech by default
		var source = Play.Find<TtsAudioClipTest>().GetComponent<AudioSource>();
		Assert.True(Play.Until(() => source.isPlaying, 10));
		// Copies out every decoded sample so that the clip's content, and not only its length, can
		// be checked.
		var samples = new float[source.clip.samples];
		source.clip.GetData(samples, 0);
		Assert.Equal(16000, source.clip.frequency);  // the rate the cloud was asked for
		Assert.InRange(source.clip.length, 0.3f, 3f);
		// At least one sample must exceed 0.05 in magnitude, so a silent clip of the right length
		// fails.
		Assert.Contains(samples, s => Math.Abs(s) > 0.05f);
	}

	/// Each video scene plays every clip it lists, driven as a user does (a command every 1.5 s, if any).
	[Theory]
	[InlineData("PlayAllVideos", null, "TheEndClips,VideoClips,UiVideo")]
	[InlineData("TestLoopVideos", "press MenuRight", "VideoClips")]
	[InlineData("AudioManipulationTesting", "key RightArrow", "VideoClips")]
	[InlineData("SinglePlaybackTest", "type _freeformInput RobotOpera_1_15_30-f-1.80-4.2.mp4|key UpArrow", "RobotOpera_1_15_30-f-1.80-4.2.mp4")]
	[InlineData("VideoPlaybackTest", null, "HorrorExpress_0_06_03-m-1.70-3.8.mp4")]
	[InlineData("VideoLoadTimeTest", null, "HorrorExpress_0_06_03-m-1.70-3.8.mp4")]
	[InlineData("SwitchVideoProjectorTest", null, "SpaceDetective_0_12_40-f-2.00-4.5.mp4")]
	[InlineData("TheaterUiTest", "click TheaterUiTest.StartGame", "NinjaBakery_0_08_44-f-1.20-3.6.mp4")]
	public void J23_VideoScenePlaysEveryClipItLists(string scene, string commands, string clips)
	{
		// An entry ending in .mp4 is a single file name; any other entry names a folder under
		// streamingAssetsPath and expands to every .mp4 in it. For example,
		// "TheEndClips,VideoClips,UiVideo" becomes the file names of all three folders.
		var expected = clips.Split(',').SelectMany(c => c.EndsWith(".mp4") ? new[] { c }
			: Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, c), "*.mp4").Select(Path.GetFileName)).ToHashSet();
		Play.Start(scene);
		var played = new HashSet<string>();
		// At the 1.5 s per 45 frames stated above (30 frames a second), the 4500-frame cap is 150
		// s. The loop stops early once every expected clip has been seen playing.
		for (int frame = 0; frame < 150 * 30 && !expected.IsSubsetOf(played); frame++)
		{
			if (commands != null && frame % 45 == 0)
				foreach (var command in commands.Split('|'))
				{
					// The split stops after the verb, so "type _freeformInput
					// RobotOpera_1_15_30-f-1.80-4.2.mp4" keeps its argument whole. An unknown verb
					// falls through to Click.
					var parts = command.Split(' ', 2);
					if (parts[0] == "press") Commands.Press(parts[1]);
					else if (parts[0] == "key") Input.Press(Enum.Parse<KeyCode>(parts[1]));
					else if (parts[0] == "type") Commands.Type(parts[1]);
					else Commands.Click(parts[1]);
				}
			Engine.Step();
			// A clip counts as played if any player reports isPlaying on any stepped frame. Clips
			// are matched by file name only, so the same name in two folders counts once.
			played.UnionWith(Engine.FindAll<VideoPlayer>(false).Where(v => v.isPlaying).Select(v => Path.GetFileName(v.url)));
		}
		Assert.Subset(played, expected);
		if (scene == "AudioManipulationTesting")  // each clip's sound goes to the source the scene fades
			Assert.Single(Play.Find<AudioManipulationTesting>().GetComponents<AudioSource>());
		if (scene == "TheaterUiTest") Assert.True(Engine.Find("LeftCurtain").transform.localPosition.x < 0);  // the curtains open
		if (scene == "VideoLoadTimeTest") Assert.True(Time.time >= 3);  // played after its timed prepare
		if (scene == "SinglePlaybackTest") { Play.Wait(2); Assert.True(On<AudioSource>("StaticAudioSource").isPlaying); }  // static over the dub window
		// Every logged error must contain "prepared in"; any other error fails every scene in the
		// theory.
		Assert.DoesNotContain(Play.Errors, e => !e.Contains("prepared in"));  // VideoLoadTimeTest logs its time as an error
	}

	[Fact]
	public void J24_MixerVolumeIsSetAndRecordedAudioGoesOverPhotonAndPlaysBack()
	{
		Play.Start("AudioMixerVolumeTest");
		Play.Wait(0.1f);
		Field<UnityEngine.Audio.AudioMixer>(Play.Find<AudioMixerVolumeTest>(), "_mixer").GetFloat("MasterVolume", out var db);
		// The third argument is the number of decimal places compared.
		Assert.Equal(-10.72f, db, 2);  // 0.5 on the quarter-circle curve

		Play.Start("AudioRecordTest");
		Play.Wait(0.5f);
		Commands.Join("Ann");
		var test = Play.Find<AudioRecordTest>();
		Commands.Rpc("Ann ReceivedAudioFloats [[0.5,0.25,0.125]]");  // the start program's rpc gives the float[] the RPC takes
		Assert.True(Play.Until(() => Field<float[]>(test, "_receivedAudio")?.Length == 3, 1));
		float[] sent = { 0f, 0.5f, -0.25f, 1f };
		// Encode returns its bytes through a callback. The task's Result blocks until that
		// callback has run, so the bytes are ready before they are sent.
		var encoded = new System.Threading.Tasks.TaskCompletionSource<byte[]>();
		AudioUtil.Encode(sent, encoded.SetResult);  // as the sending instance packs its recording
		Commands.Rpc("Ann ReceivedAudio [\"" + Convert.ToBase64String(encoded.Task.Result) + "\"]");
		// Waits up to 20 s, sleeping 2 ms on each check, until the base64 payload has replaced the
		// three floats with four decoded samples.
		Assert.True(Play.Until(() => { Thread.Sleep(2); return Field<float[]>(test, "_receivedAudio")?.Length == 4; }, 20));
		test.PlaybackReceivedAudio();
		var played = test.GetComponent<AudioSource>();
		Assert.True(played.isPlaying);
		float[] after = new float[played.clip.samples];
		played.clip.GetData(after, 0);
		// The samples must survive encoding, sending and decoding to within 1e-4 each.
		Assert.Equal(sent, after, (a, b) => Math.Abs(a - b) < 1e-4f);
	}

	[Fact]
	public void J25_FilterScenesLogTheFilteredTextAtEachLevel()
	{
		Play.Start("BwfTest");
		Play.Wait(0.1f);
		Play.Find<BwfTest>().Submit();
		// The second-to-last log line is the text unfiltered. The last line is the filtered text,
		// in which exactly three words are masked with five symbols each.
		Assert.Equal("Log: simple. simp. incel. incelebration. virgin. virginal. homosexual. sex. ass. asshole. assinine.", Play.Log[^2]);
		Assert.Matches(@"^Log: simple\. simp\. incel\. incelebration\. virgin\. virginal\. homosexual\. ([@$#&%]{5}\. ){3}assinine\.$", Play.Log[^1]);

		Play.Start("CensorshipTest");
		Play.Wait(1);
		// Keeps only the log from the MODERATE heading on, then splits it at the STRICT heading.
		// "You ass" must pass under moderate and be gone under strict, while the clean line
		// appears under strict.
		var lines = Play.Log.SkipWhile(l => l != "Log: MODERATE").ToList();
		int strict = lines.IndexOf("Log: STRICT");
		Assert.Contains("Log: You ass - You ass", lines.Take(strict));
		Assert.DoesNotContain("Log: What the shit - What the shit", lines);
		Assert.DoesNotContain("Log: You ass - You ass", lines.Skip(strict));
		Assert.Contains("Log: Have a nice day - Have a nice day", lines.Skip(strict));
	}

	[Fact]
	public void J26_ScreensRunOnFakeDataToTheEnd()
	{
		Play.Start("TestCreditsScene");
		Play.Wait(20);
		Assert.True(Play.Find<CreditsUi>().IsVoiceOverComplete());
		Assert.Equal(new[] { "Thanks for playing" }, Play.Texts);

		Play.Start("TestRoundResultsScene");
		Play.Wait(40);
		Assert.Contains("5,400", Play.Texts);  // Charlie: 1400 + 4000, counted up
		// Sorting by height, highest first, reads the cards top to bottom; the second text on each
		// card is its score.
		Assert.Equal(new[] { "5,400", "4,500", "2,250", "2,000", "2,000", "1,500" }, Engine.FindAll<RoundResultsScore>(false)
			.OrderByDescending(s => s.transform.localPosition.y).Select(s => s.GetComponentsInChildren<TMPro.TMP_Text>()[1].text));  // reordered by score
		Assert.Equal(0.8f, On<AudioSource>("ResultsMusic").volume, 3);  // the music lowered at the very end

		Play.Start("CharacterTestScript");
		Play.Wait(9);
		// Single also checks that exactly one character set is shown.
		var names = Engine.FindAll<TheaterCharacterSet>(false).Single().GetComponentsInChildren<TMPro.TMP_Text>();
		Assert.Equal(new[] { "Avery", "Blair", "Corey", "Devon", "Ellis", "New Guy" }, names.Select(t => t.text));
		Assert.All(names, t => Assert.Equal(Color.white, t.color));  // everybody has sat down
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void J27_PunTestConnectsCreatesItsRoomAndSetsItsProperties()
	{
		Play.Start("PunTest");
		Play.Wait(1);
		Assert.Equal("SwitchTest", PhotonNetwork.CurrentRoom.Name);
		Assert.Equal(10, PhotonNetwork.CurrentRoom.MaxPlayers);
		Assert.Equal(3, PhotonNetwork.CurrentRoom.CustomProperties["min_players"]);
		Assert.Equal(true, PhotonNetwork.CurrentRoom.CustomProperties["client_can_manage"]);  // the setting's default
		Assert.Contains("Connecting to Photon\nOnConnectedToMaster\nCreating Room\nJoined room SwitchTest\n", Play.Texts);
	}

	[Theory]
	[InlineData("AssetBundleTest")]
	[InlineData("LoadAssetBundleTest")]
	public void J28_TheTestBundlesObjectIsMadeAndLogsItsStart(string scene)
	{
		Play.Start(scene);
		Play.Wait(0.1f);
		// The log must hold exactly these three lines, in this order, with nothing before or
		// after.
		Assert.Equal(new[] { "Log: AssetBundleTest Awake", "Log: AssetBundleTest OnEnable", "Log: AssetBundleTest start" }, Play.Log);
		var made = Play.Find<AssetBundleTest>().transform;
		if (scene == "LoadAssetBundleTest")
			Assert.Equal(Play.Find<LoadAssetBundleTest>().transform, made.parent.parent);
	}
}
