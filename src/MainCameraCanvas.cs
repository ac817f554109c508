/*
 * Points this object's Canvas at the shared main camera once, on Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainCameraCanvas : MonoBehaviour
{
	// Start is called before the first frame update
	private void Start()
	{
		GetComponent<Canvas>().worldCamera = WtdMainCamera.Instance.GetCamera();
	}
}
