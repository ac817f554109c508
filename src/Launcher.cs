/*
 * Button handlers that load the remote-play or local-play menu scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Launcher : MonoBehaviour
{
    public void StartRemoteGame()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void StartLocalGame()
    {
        SceneManager.LoadScene("LocalPlayServerMenu");
    }
}
