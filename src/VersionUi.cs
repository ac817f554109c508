/*
 * Shows the application version with a "v" prefix, once at start.
 */
using UnityEngine;

public class VersionUi : MonoBehaviour
{
    private void Start()
    {
        GetComponent<TMPro.TMP_Text>().text = "v" + Application.version;
    }
}
