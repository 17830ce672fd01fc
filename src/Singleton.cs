using UnityEngine;

/// <summary>
/// A component that exists once. Instance returns the one in the scene, or creates it on a new
/// GameObject kept across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (T)FindObjectOfType(typeof(T));
				if (_instance == null)
				{
					var go = new GameObject(typeof(T).Name);
					_instance = go.AddComponent<T>();
					DontDestroyOnLoad(go);
				}
			}
			return _instance;
		}
	}

	/// <summary>True when the instance exists, without creating it.</summary>
	public static bool IsCreated
	{
		get { return _instance != null; }
	}
}
