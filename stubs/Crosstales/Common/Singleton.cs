// Stand-in for Crosstales.Common.Util.Singleton (plug-in base of RT-Voice and Bad Word Filter): Instance is the live
// component of that type, or one made on a new object that survives scene loads.
namespace Crosstales.Common.Util
{
	public abstract class Singleton<T> : UnityEngine.MonoBehaviour where T : Singleton<T>
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null) instance = (T)FindObjectOfType(typeof(T));
				if (instance == null)
				{
					instance = new UnityEngine.GameObject(typeof(T).Name).AddComponent<T>();
					DontDestroyOnLoad(instance.gameObject);
				}
				return instance;
			}
		}
	}
}
