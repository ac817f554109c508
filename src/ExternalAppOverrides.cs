/*
 * Made by Splash on start-up and kept for the whole run, so that anything the game is started from
 * can find this object by name or type. Nothing in the game calls it.
 */
using UnityEngine;

public class ExternalAppOverrides : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
