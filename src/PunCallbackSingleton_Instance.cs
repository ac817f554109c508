/*
 * Keeps one shared T in instance. Instance searches the scene for it on first use,
 * GetOrCreateInstance also makes a new object named after the type when none is found, and
 * SetInstance or ClearInstance set the stored one directly.
 */
using UnityEngine;
using Photon;
using Photon.Pun;

public partial class PunCallbackSingleton<T> : MonoBehaviourPunCallbacks where T : MonoBehaviourPunCallbacks {


    private static T FindInstance() {
        return (T)FindObjectOfType(typeof(T));
    }
    public static T Instance {
        get {
            if (instance == null) {
                instance = FindInstance();
            }

            return instance;
        }
    }

    public static void SetInstance(T inst) {
        instance = inst;
    }

    public void ClearInstance() {
        instance = null;
    }

    public static T GetOrCreateInstance() {
        if (instance == null) {
            instance = FindInstance();
            if (instance == null) {
                instance = new GameObject().AddComponent<T>();
                instance.transform.name = instance.GetType().ToString();
            }
        }

        return instance;
    }

    /// <summary>
    /// Clears the stored instance only when this object is that instance, so destroying a duplicate
    /// keeps the stored one.
    /// </summary>
    void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }
}
