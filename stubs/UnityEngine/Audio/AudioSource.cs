// Stand-in for UnityEngine.AudioSource (engine): keeps playback time for its clip on the audio clock (unscaled
// time, as Unity's audio ignores timeScale), stops at the clip's end unless looping; a VideoPlayer's target
// source follows the video. Nothing is heard.
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		AudioClip _clip;
		float _volume = 1f, _time;
		bool _playing, _paused, _fromVideo;
		int _playFrame;

		public AudioClip clip { get => _clip; set { if (!ReferenceEquals(value, _clip)) { _playing = _paused = false; _time = 0; } _clip = value; } }
		public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying => _playing && !_paused;
		public float time { get => _time; set => _time = _clip != null ? Mathf.Clamp(value, 0, _clip.length) : 0; }

		public void Play()
		{
			if (_clip == null) return;
			if (_playing && !_paused || _time >= _clip.length) _time = 0;
			_playing = true; _paused = false;
			_playFrame = Time.frameCount;
		}

		public void Pause() { if (_playing) _paused = true; }
		public void Stop() { _playing = _paused = _fromVideo = false; _time = 0; }

		internal void FollowVideo(bool playing, bool paused, float videoTime)
		{
			_fromVideo = _playing = playing; _paused = paused;
			_time = videoTime;
		}

		void OnEnable() { if (playOnAwake && _clip != null) Play(); }
		void OnDisable() => Stop();

		void Update()
		{
			if (!_playing || _paused || _fromVideo || Time.frameCount <= _playFrame) return;
			if (_clip == null) { Stop(); return; }
			_time += Time.unscaledDeltaTime;
			if (_time < _clip.length) return;
			if (loop) _time %= _clip.length;
			else Stop();
		}
	}
}
