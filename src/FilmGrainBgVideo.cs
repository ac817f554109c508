/*
 * A persistent single instance whose camera is switched on in Awake; any duplicate destroys
 * itself, and TurnOn and TurnOff only enable or disable that camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;
using UnityEngine.Video;

public class FilmGrainBgVideo : Singleton<FilmGrainBgVideo>
{
	[SerializeField]
	private Camera _camera;

	private void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		else
		{
			instance = this;
		}
		DontDestroyOnLoad(gameObject);

		TurnOn();
	}

	public void TurnOn()
	{
		_camera.enabled = true;
	}

	public void TurnOff()
	{
		_camera.enabled = false;
	}
}
