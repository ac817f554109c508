/*
 * Hides the mouse cursor and shows it for half a second after each movement. It uses unscaled
 * time, so a zero timeScale has no effect.
 */
using UnityEngine;

public class HideCursor : MonoBehaviour
{
    private Vector2 _lastPosition;
    /// <summary>
    /// Starting at 10 keeps the cursor hidden until the mouse first moves.
    /// </summary>
    private float _delayTimer = 10f;
    private const float _hideDelay = 0.5f;

    // Start is called before the first frame update
    void Start()
    {
        _lastPosition = Input.mousePosition;
        Cursor.visible = false;
    }

    void Update()
    {
        Vector2 position = Input.mousePosition;
        _delayTimer += Time.unscaledDeltaTime;
        if (position != _lastPosition)
        {
            _delayTimer = 0f;
        }

        Cursor.visible = _delayTimer < _hideDelay;
        _lastPosition = position;
    }
}
