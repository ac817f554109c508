/*
 * Shows a title, subtitle, player names and countdown in four text fields, all blanked by Clear
 * when the object awakes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalPlayWebPlayerList : Singleton<LocalPlayWebPlayerList>
{
	[SerializeField] private TMP_Text _titleText = null;
	[SerializeField] private TMP_Text _subTitleText = null;
	[SerializeField] private TMP_Text _playerList = null;
	[SerializeField] private TMP_Text _countdownClock = null;

	private void Awake()
	{
		Clear();
	}

	public void Clear()
	{
		UpdateTitle("");
		UpdateSubtitle("");
		UpdatePlayerList();
		UpdateCountdown("");
	}

	public void UpdateTitle(string title)
	{
		_titleText.text = title;
	}

	public void UpdateSubtitle(string subtitle)
	{
		_subTitleText.text = subtitle;
	}

	/// <summary>
	/// A null list empties the text, and every name ends with a newline, so names A and B give
	/// "A\nB\n".
	/// </summary>
	public void UpdatePlayerList(List<string> players = null)
	{
		string playerString = "";
		if (players != null)
		{
			foreach(string player in players)
			{
				playerString += player + "\n";
			}
		}
		_playerList.text = playerString;
	}

	public void UpdateCountdown(string text)
	{
		_countdownClock.text = text;
	}
}
