/*
 * Destroys its own GameObject on Awake, so the panel never remains in a scene.
 */
using UnityEngine;

public class XboxUsernameMenuPanel : Singleton<XboxUsernameMenuPanel>
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
