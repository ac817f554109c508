/*
 * Vote entry for one player, flattened into dictionaries by Serialize and rebuilt by Deserialize.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerVoteInfo
{
	public string playerId;
	public string name;
	public Color color;
	public int voteRank;

	public PlayerVoteInfo() { }

	public PlayerVoteInfo(string name, Color c)
	{
		this.name = name;
		this.color = c;
	}

	/// <summary>
	/// Keys are playerId, name, r, g, b and rank. Alpha is not written, and the result is an array,
	/// not a list.
	/// </summary>
	public static Dictionary<string, object>[] Serialize(List<PlayerVoteInfo> voteInfo)
	{
		var arr = new List<Dictionary<string, object>>();

		for (int i = 0; i < voteInfo.Count; i++)
		{
			var info = voteInfo[i];
			var dict = new Dictionary<string, object>()
			{
                { "playerId", info.playerId },
				{ "name", info.name },
				{ "r", info.color.r },
				{ "g", info.color.g },
				{ "b", info.color.b },
				{ "rank", info.voteRank }
			};

			arr.Add(dict);
		}

		return arr.ToArray();
	}

	/// <summary>
	/// Expects exactly what Serialize produced: the direct casts throw if data is not a Dictionary
	/// array, if r, g or b is not a float, or if rank is not an int. Rebuilt colors get alpha 1.
	/// </summary>
	public static List<PlayerVoteInfo> Deserialize(object data)
	{
		var array = (Dictionary<string, object>[])data;
		var list = new List<PlayerVoteInfo>();
		for (var i = 0; i < array.Length; i++)
		{
			var dict = array[i];
			var info = new PlayerVoteInfo()
			{
                playerId = (string)dict["playerId"],
				name = (string)dict["name"],
				color = new Color((float)dict["r"], (float)dict["g"], (float)dict["b"]),
				voteRank = (int)dict["rank"]
			};

			list.Add(info);
		}

		return list;
	}
}
