/*
 * Binds this object's Canvas to the post-processing camera's Camera when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostProcessingCameraCanvas : MonoBehaviour
{
	// Start is called before the first frame update
	private void Start()
	{
		GetComponent<Canvas>().worldCamera = WtdPostProcessingCamera.Instance.GetCamera();
	}
}
