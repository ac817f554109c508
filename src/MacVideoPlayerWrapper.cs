/*
 * Plays a video through a dedicated orthographic camera whose viewport is fitted to a UI
 * RawImage's on-screen rectangle, instead of drawing the video into the image itself.
 * SetCameraSettings, SetMatchViewportCamera and SetFullScreenCamera only store values, and Play
 * reads them. Play finds the image's canvas, reuses or adds a Camera on the image's object, fits
 * its viewport, hides the image and starts the player. Update refits the viewport for a few frames
 * after the screen size changes. GoAway and Dispose turn off the camera and the image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class MacVideoPlayerWrapper : UnityVideoPlayerWrapper
{
    protected Camera _camera;
    private Camera _matchViewportRectCamera;
    private VideoRenderMode _videoRenderMode;
    private float _cameraDepth;
    /// <summary>
    /// Screen size recorded by the corner-based branch of FitCameraToRect. In fullscreen or
    /// matched-viewport mode these stay 0, so Update re-arms the refit counter every frame.
    /// </summary>
    private int _screenWidth;
    private int _screenHeight;
    private Canvas _canvas;
    private bool _isFullScreen;
    /// <summary>
    /// Number of upcoming frames on which Update calls FitCameraToRect. Update sets it to 5
    /// whenever the screen size differs from the size last recorded.
    /// </summary>
    private int _updateAfterResolutionChangeCounter;

    public MacVideoPlayerWrapper(GameObject gameObject, string moviePath, float maxWidth, float maxHeight) : base(
        gameObject, moviePath, maxHeight, maxWidth, VideoAspectRatio.FitInside) {
    }

    /// <summary>
    /// The values are only stored here and take effect at the next Play.
    /// </summary>
    public override void SetCameraSettings(float cameraDepth = 0, VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane) {
        _videoRenderMode = renderMode;
        _cameraDepth = cameraDepth;
    }

    public override void SetMatchViewportCamera(Camera camera) {
        _matchViewportRectCamera = camera;
    }

    public override void SetFullScreenCamera() {
        _isFullScreen = true;
    }

    public override void Dispose() {
        base.Dispose();
        if (_camera != null) {
            _camera.enabled = false;
        }

        if (_targetRawImage != null) {
            _targetRawImage.enabled = false;
        }
    }

    /// <summary>
    /// Unlike Dispose, this keeps the player: it pauses playback and clears the player's target
    /// camera, besides hiding the camera and the image.
    /// </summary>
    public override void GoAway() {
        if (_camera != null) {
            _camera.enabled = false;
        }

        if (_targetRawImage != null) {
            _targetRawImage.enabled = false;
        }

        if (_videoPlayer != null) {
            _videoPlayer.Pause();
            _videoPlayer.targetCamera = null;
        }
    }

    /// <summary>
    /// Fullscreen letterboxing takes priority, then copying another camera's rect, then a rect
    /// computed from the RawImage. Needs _camera, which Play assigns together with _targetRawImage.
    /// </summary>
    public override void FitCameraToRect() {
        if (_targetRawImage == null) {
            return;
        }

        if (_isFullScreen) {
            _camera.LetterboxCamera(true);
            return;
        }

        if (_matchViewportRectCamera != null) {
            _camera.rect = _matchViewportRectCamera.rect;
            return;
        }

        // Example: on a 1920x1080 screen, corners projecting to x 480..1440 and y 270..810 give
        // the normalized rect (0.25, 0.25, 0.5, 0.5).
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;
        RectTransform rectTransform = _targetRawImage.GetComponent<RectTransform>();
        Vector3[] worldCorners = new Vector3[4];
        rectTransform.GetWorldCorners(worldCorners);
        float minX = float.PositiveInfinity;
        float maxX = float.NegativeInfinity;
        float minY = float.PositiveInfinity;
        float maxY = float.NegativeInfinity;
        for (int i = 0; i < worldCorners.Length; i++) {
            // Uses the canvas camera that Play filled in with Camera.main when none was set.
            Vector3 screenPoint = _canvas.worldCamera.WorldToScreenPoint(worldCorners[i]);
            if (screenPoint.x < minX) {
                minX = screenPoint.x;
            }

            if (screenPoint.x > maxX) {
                maxX = screenPoint.x;
            }

            if (screenPoint.y < minY) {
                minY = screenPoint.y;
            }

            if (screenPoint.y > maxY) {
                maxY = screenPoint.y;
            }
        }

        _camera.rect = new Rect(minX / _screenWidth, minY / _screenHeight, (maxX - minX) / _screenWidth,
            (maxY - minY) / _screenHeight);
    }

    /// <summary>
    /// Does nothing, including the base update, until Play has created the camera.
    /// </summary>
    public override void Update() {
        if (_camera == null) {
            return;
        }

        base.Update();

        // A size change seen below starts refitting on the next frame. Once a refit records the
        // new size, the check stops re-arming the counter.
        if (_updateAfterResolutionChangeCounter > 0) {
            FitCameraToRect();
            _updateAfterResolutionChangeCounter--;
        }

        if (Screen.width != _screenWidth || Screen.height != _screenHeight) {
            _updateAfterResolutionChangeCounter = 5;
        }
    }

    public override void Play(RawImage targetRawImage, UnityEngine.Audio.AudioMixerGroup mixerGroup = null) {
        if (_videoPlayer == null) {
            return;
        }

        if (mixerGroup != null) {
            AudioSource targetAudio = _videoPlayer.GetTargetAudioSource(0);
            if (targetAudio != null) {
                targetAudio.outputAudioMixerGroup = mixerGroup;
            }
        }
        
        // Searches active parents first, then inactive ones. Without a canvas Play returns before
        // assigning the image, the camera or starting playback.
        _canvas = targetRawImage.GetComponentInParent<Canvas>();
        if (_canvas == null) {
            _canvas = targetRawImage.GetComponentInParentIncludeInactive<Canvas>();
            if (_canvas == null) {
                return;
            }
        }

        if (_canvas.worldCamera == null) {
            _canvas.worldCamera = Camera.main;
        }

        _targetRawImage = targetRawImage;
        _camera = targetRawImage.GetComponent<Camera>();
        if (_camera == null) {
            _camera = targetRawImage.gameObject.AddComponent<Camera>();
        }

        _camera.orthographic = true;
        _camera.orthographicSize = _canvas.worldCamera.orthographicSize;
        FitCameraToRect();
        _camera.depth = _cameraDepth;
        // Clearing only depth keeps whatever lower-depth cameras drew visible around the video.
        _camera.clearFlags = CameraClearFlags.Depth;
        // The video reaches the screen through the camera, so the image is hidden to avoid
        // covering it.
        targetRawImage.enabled = false;
        _videoPlayer.targetCamera = _camera;
        _videoPlayer.renderMode = _videoRenderMode;
        _videoPlayer.Play();
        _camera.enabled = true;
    }

    /// <summary>
    /// Each call adds 0.5 to the depth, so the video draws after cameras that were previously at
    /// the same depth.
    /// </summary>
    public override void IncreaseCameraDepth() {
        if (_camera == null) {
            return;
        }

        _camera.depth += 0.5f;
    }
}
