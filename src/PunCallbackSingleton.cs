/*
 * Gives each subclass type its own static instance field, which LocalPlayWebGameManager's Awake
 * sets.
 */
using Photon.Pun;

public abstract partial class PunCallbackSingleton<T> : MonoBehaviourPunCallbacks where T : MonoBehaviourPunCallbacks
{
    public static T instance;
}
