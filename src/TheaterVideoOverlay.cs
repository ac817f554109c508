/*
 * Lazily found singleton that toggles a bars object over the video. It starts hidden, and
 * TheaterTransitionAnimator hides it for transitions and shows it afterwards.
 */
using UnityEngine;

public class TheaterVideoOverlay : MonoBehaviour
{
    private static TheaterVideoOverlay _instance;
    public static TheaterVideoOverlay Instance
    {
        get
        {
            // Searches the scene when accessed before this object's Awake has set the instance.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<TheaterVideoOverlay>();
            }

            return _instance;
        }
    }

    [SerializeField]
    private GameObject _bars;

    private void Awake()
    {
        _instance = this;
        Hide();
    }

    public void Show()
    {
        _bars.SetActive(true);
    }

    public void Hide()
    {
        _bars.SetActive(false);
    }
}
