/*
 * Supplies the bad-word list used by the BWF filter. Init downloads the moderate and strict word
 * lists, each only while it has not yet been fetched. ResetFilterType hands BadWordManager the
 * list for the chosen level, preferring the downloaded text and falling back to the bundled
 * TextAsset when that text is blank.
 */
using Crosstales.BWF.Manager;
using Crosstales.Common.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class ProfanityFilterManager : Singleton<ProfanityFilterManager>
{
	public TextAsset _moderateFilterFile;
	public TextAsset _strictFilterFile;

	private string _moderateFilterFromWeb;
	private string _strictFilterFromWeb;

	private ProfanityFilterType _lastLoadedType;

	public void Init()
	{
		if (_moderateFilterFromWeb == null)
		{
			StartCoroutine(LoadModerateTextFromWeb());
		}
		if (_strictFilterFromWeb == null)
		{
			StartCoroutine(LoadStrictTextFromWeb());
		}
	}

	private IEnumerator LoadModerateTextFromWeb()
	{
		using (UnityWebRequest www = new UnityWebRequest("https://filters.example/profanity_filter/some.txt"))
		{
			www.downloadHandler = new DownloadHandlerBuffer();

			yield return www.SendWebRequest();

			// On failure the field stays null, so a later Init retries the download.
			if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
			{
				yield break;
			}

			_moderateFilterFromWeb = www.downloadHandler.text;
		}
	}

	private IEnumerator LoadStrictTextFromWeb()
	{
		using (UnityWebRequest www = new UnityWebRequest("https://filters.example/profanity_filter/all.txt"))
		{
			www.downloadHandler = new DownloadHandlerBuffer();

			yield return www.SendWebRequest();

			if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
			{
				yield break;
			}

			_strictFilterFromWeb = www.downloadHandler.text;
		}
	}

	public void ResetFilterType(ProfanityFilterType type)
	{
		// A request for the level already loaded is ignored, so a download that finishes after a
		// load takes effect only once the level changes and changes back.
		if (_lastLoadedType == type)
			return;

		_lastLoadedType = type;
		// Any other level is recorded as loaded without reloading the word list.
		switch (type)
		{
			case ProfanityFilterType.Moderate:
				ResetFilterType(_moderateFilterFile, _moderateFilterFromWeb);
				break;
			case ProfanityFilterType.Strict:
				ResetFilterType(_strictFilterFile, _strictFilterFromWeb);
				break;
		}
	}

	private void ResetFilterType(TextAsset textAsset, string overrideText)
	{
		Crosstales.Common.Util.Singleton<BadWordManager>.Instance.ResetBadWordText(string.IsNullOrWhiteSpace(overrideText) ? textAsset.text : overrideText);
	}
}
