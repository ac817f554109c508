/*
 * Switches colour grading, bloom and depth of field in the post-processing profile on and off for
 * normal play and the credits. Awake caches the three settings from the volume's profile. Any
 * setting the profile lacks stays null, and every method skips it.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class WtdPostProcessingCamera : Singleton<WtdPostProcessingCamera>
{

    private ColorGrading _colorGrading;
    private DepthOfField _depthOfField;
    private Bloom _bloom;
    private PostProcessVolume _volume;
    private Camera _camera;
    
    private void Awake()
    {
        _volume = GetComponent<PostProcessVolume>();
        _volume.profile.TryGetSettings(out _colorGrading);
        _volume.profile.TryGetSettings(out _depthOfField);
        _volume.profile.TryGetSettings(out _bloom);
    }

    /// <summary>
    /// Saturation is zeroed before colour grading is switched off, because SetSaturation itself
    /// re-enables the effect.
    /// </summary>
    public void Reset()
    {

        if (_colorGrading != null)
        {
            SetSaturation(0.0f);
            _colorGrading.active = false;
        }
        
        if (_bloom != null)
        	_bloom.active = false;

        if (_depthOfField != null)
	        _depthOfField.active = false;
    }
    
    public void SetCreditsEffects()
    {
        if (_bloom != null)
            _bloom.active = true;

        if (_depthOfField != null)
            _depthOfField.active = true;
    }

    public void ResetSaturation()
    {
        SetSaturation(0.0f);
    }

    /// <summary>
    /// Any call, even with 0, activates colour grading and its enabled override before it writes
    /// the saturation value.
    /// </summary>
    public void SetSaturation(float s)
    {
        if (_colorGrading == null)
            return;
        
        _colorGrading.active = true;
        _colorGrading.enabled.value = true;
        _colorGrading.saturation.value = s;
    }

    public Camera GetCamera()
    {
	    if (_camera == null)
		    _camera = GetComponent<Camera>();
	    return _camera;
    }
}
