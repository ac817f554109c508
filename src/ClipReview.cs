/*
 * Steps a reviewer through every mp4 in the streaming-assets VideoClips folder and plays each one
 * with its dub gaps filled by static. For each clip it records a rating, three issue flags and a
 * note. All reports live in one ClipReports object that is loaded from and written back to a JSON
 * file. _currentReport points at the entry for the clip on screen, so the UI listeners edit it
 * directly. Arrow keys move _clipIndex, and PlayNextMovie saves, swaps the player and restores the
 * UI from the report. Once playback is prepared, a coroutine drives the static and the subtitles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class ClipReview : MonoBehaviour
{
	[SerializeField]
	private RawImage _playbackTarget;

	[SerializeField]
	private AudioSource _staticAudioSource;

	[SerializeField]
	private TMP_Text _clipNameText;

	[SerializeField]
	private Toggle _dubOffToggle;

	[SerializeField]
	private Toggle _clipTimingOffToggle;

	[SerializeField]
	private Toggle _srtIssueToggle;

	[SerializeField]
	private TMP_InputField _freeformInput;

	[SerializeField]
	private Button _goodButton;

	[SerializeField]
	private Button _mehButton;

	[SerializeField]
	private Button _badButton;

	[SerializeField]
	private TMP_Text _saveOutputText;

	[SerializeField]
	private TMP_Text _progressText;

	[SerializeField]
	private TMP_Text _subtitles;

	[SerializeField]
	private TMP_Text _script;
	
	/// <summary>
	/// The volume of this object's own AudioSource is set to 0 during dub gaps and restored to 1
	/// afterwards.
	/// </summary>
	private AudioSource _videoAudioSource;
	private IVideoPlayerWrapper _videoPlayer;
	private List<string> _clips;
	private int _clipIndex;
	private string _clipName;
	private string _reviewFileName;
	private ClipReports _reports;
	private ClipReviewReport _currentReport;

	/// <summary>
	/// Counts clips in the folder that have any rating. Awake sets it, and it is incremented only
	/// when a clip goes from None to rated.
	/// </summary>
	private int _numReviewed;
	private int _goodCount;
	private int _mehCount;
	private int _badCount;
	private SRTParser _srtParser;

	/// <summary>
	/// Fade lengths in seconds, and the static volume used during every dub gap.
	/// </summary>
	private const float fadeUpStaticTime = 0.3f;
	private const float fadeoutStaticTime = 0.2f;
	private const float maxStaticVolume = 0.15f;


	private void Awake()
	{
		// The path must be set before LoadFile reads it. _reports must exist before the queries
		// and sorting below run.
		_reviewFileName = Application.persistentDataPath + "/wtd_clip_review.json";
		_clipNameText.text = "Output at: " + _reviewFileName;
		LoadFile();
		_videoAudioSource = GetComponent<AudioSource>();
		_dubOffToggle.onValueChanged.AddListener(DubOffToggleChanged);
		_clipTimingOffToggle.onValueChanged.AddListener(TimingOffToggleChanged);
		_srtIssueToggle.onValueChanged.AddListener(SrtIssueToggleChanged);
		_badButton.onClick.AddListener(BadButtonClicked);
		_mehButton.onClick.AddListener(MehButtonClicked);
		_goodButton.onClick.AddListener(GoodButtonClicked);
		// GetFiles returns full paths. They are cut down to bare file names so they match the
		// clipName values in saved reports.
		_clips = new List<string>(Directory.GetFiles($"{Application.streamingAssetsPath}{Path.DirectorySeparatorChar}VideoClips", "*.mp4"));
		_clips = _clips.Select(GetFilename).ToList();
		// A clip counts as reviewed only if its report has a rating; flags or a note alone don't
		// count. Reports for files no longer in the folder are not counted.
		var reviewedClips = _reports.reports.Where(x => x.approval != ClipReviewApproval.None).Select(x => x.clipName).ToList();
		_numReviewed = _clips.Count(x => reviewedClips.Contains(x));
		var goodClips = _reports.reports.Where(x => x.approval == ClipReviewApproval.Good).Select(x => x.clipName).ToList();
		var mehClips = _reports.reports.Where(x => x.approval == ClipReviewApproval.Meh).Select(x => x.clipName).ToList();
		var badClips = _reports.reports.Where(x => x.approval == ClipReviewApproval.Bad).Select(x => x.clipName).ToList();

		// The list is sorted only while some clip is unrated. False sorts before true, so unrated
		// clips come first, then Good, Meh and Bad, each group by name. Example: unrated b, Good
		// c, Bad a gives b, c, a.
		if (_numReviewed != _clips.Count)
		{
			_clips = _clips.OrderBy(x => reviewedClips.Contains(x))
				.ThenByDescending(x => goodClips.Contains(x))
				.ThenByDescending(x => mehClips.Contains(x))
				.ThenByDescending(x => badClips.Contains(x))
				.ThenBy(x => x)
				.ToList();
		}

		UpdateProgressText();
		PlayNextMovie();
	}

	private string GetFilename(string path)
	{
		// Keeps the text after the last separator. With no separator, LastIndexOf gives -1 and the
		// whole string is returned.
		return path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
	}

	private void BadButtonClicked()
	{
		UpdateApproval(ClipReviewApproval.Bad);
	}
	
	private void MehButtonClicked()
	{
		UpdateApproval(ClipReviewApproval.Meh);
	}
	
	private void GoodButtonClicked()
	{
		UpdateApproval(ClipReviewApproval.Good);
	}

	/// <summary>
	/// Ratings are ignored until a clip is loaded. Re-rating a clip that already has a rating moves
	/// it between groups but leaves _numReviewed unchanged. Every rating is saved to disk at once.
	/// </summary>
	private void UpdateApproval(ClipReviewApproval approval)
	{
		if (_currentReport == null)
			return;
		
		if(_currentReport.approval == ClipReviewApproval.None)
		{
			_numReviewed++;
			UpdateProgressText();
		}
		
		_currentReport.approval = approval;
		UpdateProgressText();
		UpdateButtonDisplay();
		SaveFile();
	}

	private void UpdateProgressText()
	{
		// The counts are recomputed from all reports on every call and limited to file names in
		// _clips, so entries for removed files are left out.
		_goodCount = _reports.reports.Count(x => x.approval == ClipReviewApproval.Good && _clips.Contains(x.clipName));
		_mehCount = _reports.reports.Count(x => x.approval == ClipReviewApproval.Meh && _clips.Contains(x.clipName));
		_badCount = _reports.reports.Count(x => x.approval == ClipReviewApproval.Bad && _clips.Contains(x.clipName));
		_progressText.text = $"Reviewed {_numReviewed} of {_clips.Count}\n";
		_progressText.text += $"Good Count: {_goodCount}\n";
		_progressText.text += $"Meh Count: {_mehCount}\n";
		_progressText.text += $"Ditch Count: {_badCount}\n";
	}

	/// <summary>
	/// Toggle changes edit the report in memory only and reach disk on the next SaveFile. Setting
	/// isOn in PlayNextMovie also fires these listeners, which write back the same values.
	/// </summary>
	private void DubOffToggleChanged(bool value)
	{
		if(_currentReport == null)
			return;
		_currentReport.dubTimingOff = value;
	}
	
	private void TimingOffToggleChanged(bool value)
	{
		if(_currentReport == null)
			return;
		_currentReport.clipTimingOff = value;
	}
	
	private void SrtIssueToggleChanged(bool value)
	{
		if(_currentReport == null)
			return;
		_currentReport.srtIssue = value;
	}

	private void Update()
	{
		CheckSkipClip();
	}

	/// <summary>
	/// A missing file gives an empty report list.
	/// </summary>
	private void LoadFile()
	{
		if (File.Exists(_reviewFileName))
		{
			_reports = JsonUtility.FromJson<ClipReports>(File.ReadAllText(_reviewFileName));
		}
		else
		{
			_reports = new ClipReports();
		}
	}

	private void SaveFile()
	{
		File.WriteAllText(_reviewFileName, JsonUtility.ToJson(_reports));
		_saveOutputText.text = $"Saved to {_reviewFileName}";
	}
	
	/// <summary>
	/// Left and Right step one clip back or forward. Up leaves dir at 0, which reloads the current
	/// clip. On any other frame the method returns without acting.
	/// </summary>
	private void CheckSkipClip()
	{
		int dir = 0;
		if (Input.GetKeyDown(KeyCode.LeftArrow))
			dir = -1;
		else if (Input.GetKeyDown(KeyCode.RightArrow))
			dir = 1;
		else if (!Input.GetKeyDown(KeyCode.UpArrow))
			return;
		
		_clipIndex += dir;
		PlayNextMovie();
	}

	private void PlayNextMovie()
	{
		_subtitles.text = "";
		
		// The note field has no listener, so it is copied into the outgoing report here, before
		// the save.
		if (_currentReport != null)
			_currentReport.text = _freeformInput.text;
		
		SaveFile();
		
		// Wraps around: stepping left from 0 goes to the last clip, and stepping right from the
		// last goes to 0. With an empty list, the index lookup below throws.
		if (_clipIndex < 0) 
			_clipIndex = _clips.Count - 1;
		else if (_clipIndex >= _clips.Count)
			_clipIndex = 0;

		// Ends the previous clip's audio coroutine before its player is disposed.
		StopAllCoroutines();

		if (_videoPlayer != null)
			_videoPlayer.Dispose();
		
		_staticAudioSource.Stop();
		_staticAudioSource.time = 0;
		_clipName = _clips[_clipIndex];
		_clipNameText.text = _clipName;
		// Reuses the saved report for this file name or registers a new one, so every clip that is
		// visited gets an entry, even if it is never rated.
		_currentReport = _reports.reports.Where(x => x.clipName == _clipName).FirstOrDefault();
		if (_currentReport == null)
		{
			_currentReport = new ClipReviewReport
			{
				clipName = _clipName
			};
			_reports.reports.Add(_currentReport);
		}

		_dubOffToggle.isOn = _currentReport.dubTimingOff;
		_clipTimingOffToggle.isOn = _currentReport.clipTimingOff;
		_srtIssueToggle.isOn = _currentReport.srtIssue;
		_freeformInput.text = _currentReport.text;
		UpdateButtonDisplay();

		_videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, "VideoClips", 960, 540, false, VideoAspectRatio.FitInside);
		_videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
		_srtParser = new SRTParser(_clipName);
		// The new player may already be prepared, in which case playback starts at once. Otherwise
		// PrepareComplete runs from the Prepare callback.
		if (_videoPlayer.IsPrepared())
		{
			PrepareComplete(_videoPlayer);
			return;
		}
		
		_videoPlayer.Prepare(PrepareComplete);
	}

	private void UpdateButtonDisplay()
	{
		_badButton.enabled = false;
		// ColorBlock is a struct, so it is copied, changed and assigned back. Only the selected
		// rating's button gets its colour; the others are white.
		var colors = _badButton.colors;
		colors.normalColor = _currentReport.approval == ClipReviewApproval.Bad ? Color.red : Color.white;
		_badButton.colors = colors;
		_badButton.enabled = true;

		_mehButton.enabled = false;
		colors = _mehButton.colors;
		colors.normalColor = _currentReport.approval == ClipReviewApproval.Meh ? Color.yellow : Color.white;
		_mehButton.colors = colors;
		_mehButton.enabled = true;

		_goodButton.enabled = false;
		colors = _goodButton.colors;
		colors.normalColor = _currentReport.approval == ClipReviewApproval.Good ? Color.green : Color.white;
		_goodButton.colors = colors;
		_goodButton.enabled = true;
	}

	private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
	{
		_videoAudioSource.volume = 1.0f;
		_staticAudioSource.time = 0.0f;
		_videoPlayer.Play(_playbackTarget);
		// Uses subtitle-driven dub gaps when the clip's SRT has subtitles, and time-based gaps
		// otherwise.
		if (_srtParser != null && _srtParser.HasSubtitles())
		{
			StartCoroutine(DubPlaybackSubtitles());
		}
		else
		{
			StartCoroutine(DubPlaybackTimeStuff());
		}
	}

	/// <summary>
	/// Over 0.3 s, static fades from 0 to 0.15 and video audio from 1 to 0. After 0.15 s, static is
	/// 0.075 and video is 0.5. Lerp clamps, so the last frame lands on the end values.
	/// </summary>
	private IEnumerator FadeUpStatic()
	{
		_staticAudioSource.time = 1.0f;
		_staticAudioSource.volume = 0.0f;
		_staticAudioSource.Play();
		_videoAudioSource.volume = 1.0f;
		float elapsed = 0;
		while (elapsed <= fadeUpStaticTime)
		{
			elapsed += Time.deltaTime;
			_staticAudioSource.volume = Mathf.Lerp(0.0f, maxStaticVolume, elapsed / fadeUpStaticTime);
			_videoAudioSource.volume = Mathf.Lerp(1.0f, 0.0f, elapsed / fadeUpStaticTime);
			yield return null;
		}
	}

	private IEnumerator FadeOutStatic()
	{
		float elapsed = 0;
		while (elapsed <= fadeoutStaticTime)
		{
			elapsed += Time.deltaTime;
			_staticAudioSource.volume = Mathf.Lerp(maxStaticVolume, 0.0f, elapsed / fadeoutStaticTime);
			_videoAudioSource.volume = Mathf.Lerp(0.0f, 1.0f, elapsed / fadeoutStaticTime);
			yield return null;
		}
	}

	/// <summary>
	/// Each frame, looks up the SRT block for the current playback time. In a gap between blocks,
	/// video audio comes back if the last block was a dub. A new plain block shows its text with
	/// video audio on. A new dub block mutes the video, plays static, then waits for a plain block
	/// or no block.
	/// </summary>
	private IEnumerator DubPlaybackSubtitles()
	{
		string scriptText = _srtParser.GetScript();
		if (string.IsNullOrWhiteSpace(scriptText))
		{
			_script.text = "";	
		}
		else
		{
			_script.text = "<align=center>Script\n\n" + scriptText;
		}
		SubtitleBlock lastBlock = null;
		while (_srtParser.HasSubtitles())
		{
			SubtitleBlock block = _srtParser.GetForTime(_videoPlayer.GetPlaybackTime());
			if (block == null)
			{
				if (lastBlock != null && lastBlock.IsForDub)
				{
					_videoAudioSource.volume = 1.0f;
					_staticAudioSource.Stop();
				}
				
				_subtitles.text = "";
				lastBlock = null;
				yield return null;
				continue;
			}

			if (lastBlock != null && block.Index == lastBlock.Index)
			{
				yield return null;
				continue;
			}


			lastBlock = block;
			if (block.IsForDub)
			{
				_staticAudioSource.time = 1.0f;
				_staticAudioSource.volume = maxStaticVolume;
				_staticAudioSource.Play();
				_videoAudioSource.volume = 0.0f;
				_subtitles.text = block.Text + " [Missing Audio]";
				// Leaving this wait does not restore the audio. The next outer pass does that,
				// through the gap branch or the plain-block branch.
				while (block != null)
				{
					if (!block.IsForDub)
						break;
					yield return null;
					block = _srtParser.GetForTime(_videoPlayer.GetPlaybackTime());
				}
			}
			else
			{
				_videoAudioSource.volume = 1.0f;
				_staticAudioSource.Stop();
				_subtitles.text = block.Text;
				yield return null;
			}

		}
		
		// Runs once the parser has no more subtitles: clears the text and undoes the mute if
		// playback ended inside a dub.
		_subtitles.text = "";
		if (lastBlock != null && lastBlock.IsForDub)
		{
			_videoAudioSource.volume = 1.0f;
			_staticAudioSource.Stop();
		}
	}

	/// <summary>
	/// The dub window comes from Utils. Static starts at startTime, or at once when that is 0. If
	/// an end time is given, static stops when playback reaches it; otherwise static runs until
	/// LoopPointReached. Example: start 2.0, end 5.0 at 60 fps mutes the video at about 1.983 s and
	/// restores it at 5.0 s.
	/// </summary>
	private IEnumerator DubPlaybackTimeStuff()
	{
		(float startTime, float? endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);
		
		float end = endTime.HasValue ? endTime.Value : _videoPlayer.GetClipLength();
		
		if (Mathf.Approximately(0.0f, startTime))
		{
			_staticAudioSource.time = 1.0f;
			_staticAudioSource.volume = maxStaticVolume;
			_staticAudioSource.Play();
			_videoAudioSource.volume = 0.0f;
		}
		else
		{
			float diff = Mathf.Abs(end - startTime);
			// Subtracting one frame's delta starts the static up to a frame early rather than
			// late.
			while (_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime)
			{
				yield return null;
			}
			Debug.Log($"{_clipName} waiting for {startTime} played at {_videoPlayer.GetPlaybackTime()}");
			_staticAudioSource.time = 1.0f;
			_staticAudioSource.volume = maxStaticVolume;
			_staticAudioSource.Play();        
			_staticAudioSource.volume = maxStaticVolume;
			_videoAudioSource.volume = 0.0f;
		}

		if (!endTime.HasValue)
			yield break;
		
		float diff2 = Mathf.Abs(_videoPlayer.GetClipLength() - end);
		while (_videoPlayer.GetPlaybackTime() < endTime.Value)
		{
			yield return null;
		}
		_videoAudioSource.volume = 1.0f;
		_staticAudioSource.Stop();
		
	}

	/// <summary>
	/// Stops the static at clip end. Video volume is left as it is until the next PrepareComplete
	/// sets it to 1.
	/// </summary>
	private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
	{
		_staticAudioSource.Stop();
	}

	void OnApplicationQuit()
	{
		if (_currentReport != null)
			_currentReport.text = _freeformInput.text;
		SaveFile();
	}

	/// <summary>
	/// JsonUtility stores these values as integers, so reordering the members changes the meaning
	/// of saved files. None means unrated.
	/// </summary>
	[Serializable]
	enum ClipReviewApproval
	{
		None,
		Bad,
		Meh,
		Good
	}

	/// <summary>
	/// One entry per clip file name. On duplicates, PlayNextMovie uses the first match.
	/// </summary>
	[Serializable]
	class ClipReviewReport
	{
		public string clipName;
		public bool dubTimingOff;
		public bool clipTimingOff;
		public bool srtIssue;
		public ClipReviewApproval approval;
		public string text;
	}
	
	[Serializable]
	class ClipReports
	{
		public List<ClipReviewReport> reports = new List<ClipReviewReport>();
	}
}
