/*
 * Lazily creates one holder object on first access and hands out fresh child AudioSources parented
 * under it, so they all share one place in the scene.
 */
using UnityEngine;

public class VideoPlayerHolder : MonoBehaviour
{
    private static VideoPlayerHolder _instance;

    public static VideoPlayerHolder Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("VideoPlayerHolder").AddComponent<VideoPlayerHolder>();

            }

            return _instance;
        }
    }

    public AudioSource GetNewChildHolder()
    {
        var holder = new GameObject();
        holder.transform.SetParent(transform);
        var sound = holder.AddComponent<AudioSource>();
        // Callers must start playback themselves.
        sound.playOnAwake = false;
        return sound;
    }
}
