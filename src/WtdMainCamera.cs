/*
 * Keeps one main-camera object alive across scene loads and caches its Camera for canvases that
 * need it.
 */
using UnityEngine;

public class WtdMainCamera : MonoBehaviour
{
    public static WtdMainCamera Instance
    {
	    get {
			if(_instance == null)
				_instance = FindObjectOfType<WtdMainCamera>();
			return _instance;
		}
    }

    private Camera _camera;
    private static WtdMainCamera _instance;

    private void Awake()
    {
	    if (_instance != null && _instance != this)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    _instance = this;
        // DontDestroyOnLoad applies only to root objects, so the object is detached first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
    }

    public Camera GetCamera()
    {
	    if (_camera == null)
		    _camera = GetComponent<Camera>();
	    return _camera;
    }
}
