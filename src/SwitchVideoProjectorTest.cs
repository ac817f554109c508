/*
 * Prepares a VideoPlayer on Awake and, once preparation completes, plays it and shows a UI object;
 * the handler is attached before Prepare is called so the completion event cannot be missed.
 */
using UnityEngine;
using UnityEngine.Video;

public class SwitchVideoProjectorTest : MonoBehaviour {

    [SerializeField] private GameObject _ui;
    [SerializeField] private VideoPlayer _videoPlayer;
    
    // Use this for initialization
    void Awake()
    {
        Debug.Log("\nPREPARING\n");
        _videoPlayer.prepareCompleted += PrepareComplete;
        _videoPlayer.Prepare();
    }

    private void PrepareComplete(VideoPlayer vp = null)
    {
        Debug.Log("\nPREPARE COMPLETE\n");

        _videoPlayer.Play();
        _ui.gameObject.SetActive(true);
    }
}
