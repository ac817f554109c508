/*
 * Holds one player's id, name, color, optional audio clip and an active flag that starts true.
 * ToPlayerVoteInfo copies id, name and color into a new PlayerVoteInfo whose voteRank stays 0.
 */
using System;
using UnityEngine;

public class PlayerAndColor
{
	private static readonly System.Random random = new System.Random();

	public string playerId;
	public string name;
	public Color color;
	public bool useAltCharacter;
	public AudioClip audioClip;
	public bool isActive = true;

	public PlayerAndColor(string playerId, string name, Color color, AudioClip clip = null)
	{
		this.playerId = playerId;
		this.name = name;
		this.color = color;

		useAltCharacter = random.Next(1, 100) % 2 == 1;
		useAltCharacter = false;

		this.audioClip = clip;
	}

	public PlayerVoteInfo ToPlayerVoteInfo()
	{
		return new PlayerVoteInfo()
        {
            playerId = this.playerId,
			name = this.name,
			color = this.color
        };
	}
}
