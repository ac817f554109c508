using Photon.Pun;

public abstract class PunCallbackSingleton<T> : MonoBehaviourPunCallbacks where T : MonoBehaviourPunCallbacks
{
    public static T instance;
}
