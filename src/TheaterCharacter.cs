/*
 * Shows one player's figure and name label. UpdatePlayer assigns or clears the seat and puts the
 * figure back at its standing position. UpdateWaiting sits the figure down once that player is no
 * longer being waited on, playing the player's sound and switching to the submitted color.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using WaitTime = Yielders;
using UnityEngine.UI;

public class TheaterCharacter : MonoBehaviour
{
	private TMP_Text _text;

	[SerializeField]
	private RectTransform _imageHolder;

	[SerializeField]
	private AnimationCurve _seatedCurve;

	[SerializeField]
	private float _seatedYPosition = -150;

	[SerializeField]
	private Color _waitingColor;

	[SerializeField]
	private Color _submittedColor;

	private bool _isSeated;
	private PlayerAndColor _player;

	public void UpdatePlayer(PlayerAndColor player, TMP_Text text)
	{
		_player = player;
		// The label is stored before the null check, so an empty seat still has its text cleared.
		_text = text;
		_isSeated = false;

		if (_player == null)
		{
			_imageHolder.gameObject.SetActive(false);
			_text.text = "";
			return;
		}

		_imageHolder.anchoredPosition = Vector2.zero;
		_imageHolder.gameObject.SetActive(true);
		_text.text = player.name;
		_text.color = _waitingColor;
		gameObject.SetActive(true);
	}

	public void KickPlayer()
	{
		_imageHolder.gameObject.SetActive(false);
		_text.text = "";
	}

	public void UpdateWaiting(bool waiting, bool playSfx = true)
	{
		if (waiting)
		{
			return;
		}

		// Sitting happens once per UpdatePlayer, the only place that resets _isSeated.
		if (_player == null || _isSeated)
		{
			return;
		}

		if (playSfx)
		{
			AudioManager.Instance.PlaySfx(_player.audioClip);
		}

		_text.color = _submittedColor;
		_isSeated = true;
		StartCoroutine(SitDown());
	}

	IEnumerator SitDown()
	{
		float elapsed = 0;
		float time = 0.15f;

		Vector2 start = Vector2.zero;
		Vector2 end = new Vector2(0, _seatedYPosition);

		while (elapsed <= time)
		{
			elapsed += Time.deltaTime;

			_imageHolder.anchoredPosition = _seatedCurve.Lerp(start, end, elapsed / time);

			yield return null;
		}
	}
}
