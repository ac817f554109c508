// Stand-in for UnityEngine.Video.VideoPlayer (engine): keeps time and frame from the clip file's own MP4 header
// (duration, frame rate, size), prepares on a later frame, plays on the audio clock (unscaled time, as Unity's
// default DSP time update does), fires prepareCompleted/loopPointReached/seekCompleted; a target
// AudioSource plays along. A relative url (as scene data gives it) lies under GAME_DATA_PATH. Nothing is drawn or heard.
using System;
using System.IO;

namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }
	public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
	public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		public event EventHandler prepareCompleted, loopPointReached, seekCompleted;

		public VideoSource source { get; set; } = VideoSource.VideoClip;
		public string url { get => _url; set { if (value != _url) { Stop(); _url = value ?? ""; } } }
		public bool playOnAwake { get; set; } = true;
		public bool isLooping { get; set; }
		public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
		public RenderTexture targetTexture { get; set; }
		public Camera targetCamera { get; set; }
		public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		/// <summary>
		/// In this stub the texture is the targetTexture once prepared, whatever the renderMode,
		/// and null before then; Unity's own texture is the internal texture the player decodes
		/// into.
		/// </summary>
		public Texture texture => _prepared ? targetTexture : null;

		public bool isPrepared => _prepared;
		public bool isPlaying => _playing && !_paused;
		public bool isPaused => _paused;
		public double length => _header?.Length ?? 0;
		public float frameRate => _header?.FrameRate ?? 0;
		public ulong frameCount => _header?.FrameCount ?? 0;
		public uint width => _header?.Width ?? 0;
		public uint height => _header?.Height ?? 0;
		public double time { get => _time; set { _time = Math.Clamp(value, 0, length); _seekFrame = Time.frameCount; _seekPending = true; } }
		public long frame { get => Math.Min((long)Math.Floor(_time * frameRate + 1e-6), Math.Max(0, (long)frameCount - 1)); set => time = frameRate > 0 ? value / (double)frameRate : 0; }

		string _url = "";
		Mp4Header _header;
		bool _preparing, _prepared, _playing, _paused, _playWhenPrepared, _seekPending;
		int _prepareFrame, _playFrame, _seekFrame;
		double _time;
		AudioSource[] _targets = new AudioSource[0]; // per audio track (an array, so Instantiate copies it)

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
		{
			if (trackIndex >= _targets.Length) Array.Resize(ref _targets, trackIndex + 1);
			_targets[trackIndex] = source;
		}
		public AudioSource GetTargetAudioSource(ushort trackIndex) => trackIndex < _targets.Length ? _targets[trackIndex] : null;

		public void Prepare()
		{
			if (_prepared || _preparing) return;
			_preparing = true;
			_prepareFrame = Time.frameCount;
		}

		public void Play()
		{
			if (!_prepared) { _playWhenPrepared = true; Prepare(); return; }
			if (_playing && !_paused) return;
			if (_time >= length) _time = 0;
			_playing = true; _paused = false;
			_playFrame = Time.frameCount;
			SyncAudio();
		}

		public void Pause()
		{
			if (!_prepared) return;
			_playing = true; _paused = true;
			SyncAudio();
		}

		public void Stop()
		{
			_playing = _paused = _prepared = _preparing = _playWhenPrepared = _seekPending = false;
			_time = 0;
			_header = null;
			SyncAudio();
		}

		public void StepForward()
		{
			if (!_prepared) return;
			_paused = true; _playing = true;
			time = Math.Min(length, (frame + 1) / (double)frameRate);
		}

		void OnEnable() { if (playOnAwake && !string.IsNullOrEmpty(_url)) Play(); }
		void OnDisable() => Stop();

		void Update()
		{
			if (_preparing && Time.frameCount > _prepareFrame) FinishPrepare();
			if (_seekPending && Time.frameCount > _seekFrame) { _seekPending = false; seekCompleted?.Invoke(this); }
			if (!_prepared || !_playing || _paused || Time.frameCount <= _playFrame) return;
			_time += Time.unscaledDeltaTime;
			if (_time >= length)
			{
				loopPointReached?.Invoke(this);
				if (!_playing || _time < length) return; // stopped or sought by a handler
				if (!isLooping) { _time = length; _playing = false; SyncAudio(); return; }
				_time = length > 0 ? _time % length : 0;
			}
			SyncAudio();
		}

		void FinishPrepare()
		{
			_preparing = false;
			string path = _url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(_url).LocalPath : _url;
			if (!Path.IsPathRooted(path)) path = Path.Combine(Application.gameDataPath, path);  // a url set by scene data
			try { _header = Mp4Header.Read(path); }
			catch (Exception e)
			{
				_playWhenPrepared = false;
				string message = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot read file." : "Unsupported file format: " + e.Message;
				Debug.LogError($"VideoPlayer cannot play url {_url}: {message}");
				return;
			}
			_prepared = true;
			prepareCompleted?.Invoke(this);
			if (_playWhenPrepared && _prepared) { _playWhenPrepared = false; Play(); }
		}

		void SyncAudio()
		{
			if (audioOutputMode != VideoAudioOutputMode.AudioSource) return;
			foreach (var target in _targets)
				if (target != null) target.FollowVideo(_playing, _paused, (float)_time);
		}
	}
}
