/*
 * Base for a credits page whose graphics fade together. Reset caches the graphics on first use,
 * hides them and activates the page. FadeText lerps their alpha over scaled time, so it slows or
 * stops with Time.timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CreditsPage : MonoBehaviour
{
    [SerializeField]
    float _holdTime = 4f;

    protected Graphic[] _graphics;

    public void Reset()
    {
        if (_graphics == null)
        {
            StoreText();
        }

        SetAlpha(0);
        gameObject.SetActive(true);
    }

    protected virtual void StoreText()
    {
        _graphics = GetComponentsInChildren<Graphic>();
    }

    /// <summary>
    /// The final frame overshoots time, but Mathf.Lerp clamps the ratio, so the page ends exactly
    /// at end.
    /// </summary>
    public IEnumerator FadeText(float start, float end, float time)
    {
        float elapsed = 0.0f;

        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;

            SetAlpha(Mathf.Lerp(start, end, elapsed / time));

            yield return null;
        }
    }

    protected void SetAlpha(float alpha)
    {
        for (int i = 0; i < _graphics.Length; i++)
        {
            _graphics[i].SetAlpha(alpha);
        }
    }

    public float GetWaitTime()
    {
        return _holdTime;
    }
}
