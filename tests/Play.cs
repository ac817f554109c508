// Test helper: runs the game as the start program does, each test on a fresh world and its own save folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	public static readonly List<string> Log = new List<string>();

	static Play()
	{
		Application.logMessageReceived += (text, stack, type) => Log.Add(type + ": " + text);
	}

	/// A new process: the game's own statics forgotten, a new world, the scene (null = build index 0) loaded.
	/// The save folder is kept when given (a second start of the same user), else a new one is made.
	public static string Start(string scene = null, string dataFolder = null)
	{
		dataFolder ??= Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataFolder);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataFolder);
		ForgetStatics();
		Log.Clear();
		Engine.Start(scene);
		return dataFolder;
	}

	/// From now on the game reads a copy of its StreamingAssets, for a test to change a file in, until STREAMING_ASSETS_PATH is unset.
	public static string UseStreamingAssetsCopy()
	{
		string copy = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(Application.streamingAssetsPath, copy);
		Environment.SetEnvironmentVariable("STREAMING_ASSETS_PATH", copy);
		return copy;
	}

	public static bool Until(Func<bool> condition, float maxSeconds = 60) => Engine.RunUntil(condition, maxSeconds);

	public static void Wait(float seconds) => Engine.Advance(seconds);

	public static T Find<T>() where T : class => Engine.FindAll<T>(false).FirstOrDefault();

	public static List<string> Texts => Commands.VisibleTexts();

	public static IEnumerable<string> Errors => Log.Where(l => l.StartsWith("Error") || l.StartsWith("Exception"));

	static Dictionary<FieldInfo, object> initialStatics;

	/// The game's own statics (its objects and singletons) set back to what a new process starts with.
	static void ForgetStatics()
	{
		var game = typeof(SaveDataManager).Assembly;
		initialStatics ??= game.GetTypes().Where(t => !t.IsGenericTypeDefinition)
			.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(f => !f.IsInitOnly && !f.IsLiteral && !f.FieldType.IsValueType
				&& (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.FieldType.Assembly == game))
			.ToDictionary(f => f, f => f.GetValue(null));
		foreach (var field in initialStatics)
		{
			field.Key.SetValue(null, field.Value);
		}
	}
}
