/*
 * Keeps its object alive across scene loads by marking it DontDestroyOnLoad as soon as it wakes.
 */
using UnityEngine;

public class LocalPlayWebMenuConnecting : MonoBehaviour {
	private void Awake() {
		DontDestroyOnLoad(this);
	}
}
