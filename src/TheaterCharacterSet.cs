/*
 * Maps the player list onto fixed seats, picking the A or alternate B figure for each seat. It
 * tracks the chosen figures by player id, so waiting updates and kicks reach the right one.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using WaitTime = Yielders;
using UnityEngine.UI;

public class TheaterCharacterSet : MonoBehaviour
{
	[SerializeField]
	private TheaterCharacter[] _orderedCharacterAList, _orderedCharacterBList;

	[SerializeField]
	private TMP_Text[] _orderedNameList;

	private Dictionary<string, TheaterCharacter> _playerCharacterMap = new Dictionary<string, TheaterCharacter>();

	public void Init(List<PlayerAndColor> players)
	{
		_playerCharacterMap.Clear();
		// The seat count comes from the A list's length, so players past that count get no seat,
		// and the B and name lists must be at least as long.
		for (int i = 0; i < _orderedCharacterAList.Length; i++)
		{
			if (i >= players.Count || players[i].isActive == false)
			{
				_orderedNameList[i].text = "";
				_orderedCharacterAList[i].gameObject.SetActive(false);
				_orderedCharacterBList[i].gameObject.SetActive(false);
			}
			else
			{
				var listToUse = players[i].useAltCharacter ? _orderedCharacterBList : _orderedCharacterAList;
				var listToNotUse = !players[i].useAltCharacter ? _orderedCharacterBList : _orderedCharacterAList;
				listToUse[i].UpdatePlayer(players[i], _orderedNameList[i]);
				listToNotUse[i].gameObject.SetActive(false);
				_playerCharacterMap[players[i].playerId] = listToUse[i];
			}
		}
	}

	public void UpdateWaiting(List<string> waitingOnPlayerIDs, bool playSfx = true)
	{
		foreach (var playerId in _playerCharacterMap.Keys)
		{
			_playerCharacterMap[playerId].UpdateWaiting(waitingOnPlayerIDs.Contains(playerId), playSfx);
		}
	}

	public void PlayerKicked(string playerId)
	{
		// Unknown ids are ignored, and removing the entry stops later waiting updates from
		// reaching the kicked figure.
		if (_playerCharacterMap.ContainsKey(playerId) == false)
		{
			return;
		}

		_playerCharacterMap[playerId].KickPlayer();
		_playerCharacterMap.Remove(playerId);
	}
}
