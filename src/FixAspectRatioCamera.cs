/*
 * Keeps the game at 16:9 whatever the window's shape: the camera this sits on is letterboxed, and
 * canvas scalers match the screen's height on a wider screen or its width on a narrower one.
 * ResetAspectRatio runs on Start and again when the options change the resolution. On the first
 * start (no save file yet) the window is set to the largest 16:9 size the display holds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixAspectRatioCamera : MonoBehaviour
{
    private const float TARGET_ASPECT = 16f / 9f;

    private void Start()
    {
        ResetAspectRatio();
    }

    public void ResetAspectRatio()
    {
        GetComponent<Camera>().LetterboxCamera(true);
        UpdateCanvasScaling(true);
    }

    public static void UpdateCanvasScaling(GameObject root)
    {
        foreach (CanvasScaler scaler in root.GetComponentsInChildren<CanvasScaler>(true))
        {
            UpdateCanvasScaler(scaler);
        }
    }

    public static void UpdateCanvasScaling(bool includeInactive)
    {
        foreach (CanvasScaler scaler in FindObjectsOfType<CanvasScaler>(includeInactive))
        {
            UpdateCanvasScaler(scaler);
        }
    }

    private static void UpdateCanvasScaler(CanvasScaler scaler)
    {
        scaler.matchWidthOrHeight = (float)Screen.width / Screen.height > TARGET_ASPECT ? 1f : 0f;
    }

    public static void SetInitialStandalonResolution()
    {
        Resolution display = Screen.currentResolution;
        int width = display.width;
        int height = display.height;
        if ((float)width / height > TARGET_ASPECT)
        {
            width = Mathf.RoundToInt(height * TARGET_ASPECT);
        }
        else
        {
            height = Mathf.RoundToInt(width / TARGET_ASPECT);
        }

        Screen.SetResolution(width, height, Screen.fullScreen);
    }
}
