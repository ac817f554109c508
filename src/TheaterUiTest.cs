/*
 * Plays a short intro transition on a UI canvas. When StartGame is called, the logo graphics fade
 * out, the UI block slides down and grows, and two curtains slide apart over half a second. After
 * a one-second pause the video plays, and its display graphic is switched on a frame later. The
 * video is prepared and its render texture wiped in Awake, so the target shows nothing stale
 * before playback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TheaterUiTest : MonoBehaviour
{
    [SerializeField] private Graphic[] _logoGraphics;
    [SerializeField] private RectTransform _ui;

    [SerializeField] private VideoPlayer _videoPlayer;
    [SerializeField] private Graphic _videoPlaybackTarget;

    [SerializeField] private RectTransform _leftCurtain;
    [SerializeField] private RectTransform _rightCurtain;
    
    private Graphic[] _logoRenderers;

    private void Awake()
    {
        _videoPlaybackTarget.enabled = false;
        _videoPlayer.Prepare();

        ClearRenderTexture();
    }

    private void OnDestroy()
    {
        ClearRenderTexture();
    }

    private void ClearRenderTexture()
    {
        // Saves and restores the active render target so that clearing the video texture leaves
        // whatever was being drawn to untouched.
        RenderTexture temp = RenderTexture.active;
        RenderTexture.active = _videoPlayer.targetTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = temp;
    }

    public void StartGame()
    {
        StartCoroutine(ZoomIn());
    }
    
    //just a test tween
    private IEnumerator ZoomIn()
    {
        float elapsed = 0f;
        float time =0.5f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            // On the last pass elapsed / time can exceed 1, but Lerp clamps it, so every value
            // lands exactly on its end point: alpha 0, UI offset (0,-70), scale 2.1, curtains at
            // -260 and 250.
            float alpha = Mathf.Lerp(1f, 0f, elapsed / time);
            for (int i = 0; i < _logoGraphics.Length; i++)
            {
                Color color = _logoGraphics[i].color;
                color.a = alpha;
                _logoGraphics[i].color = color;
            }

            _ui.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(0, -70), elapsed / time);
            _ui.localScale = Vector2.Lerp(new Vector2(1.7f, 1.7f), new Vector2(2.1f, 2.1f), elapsed / time);
            
            _leftCurtain.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(-260f, 0), elapsed / time);
            _rightCurtain.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(250, 0), elapsed / time);
            
            yield return null;
        }

        yield return Yielders.Get(1f);
        _videoPlayer.Play();

        yield return null; //frame delay to hide render texture from camera
        _videoPlaybackTarget.enabled = true;
        
    }
}
