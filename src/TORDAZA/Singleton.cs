using UnityEngine;

namespace TORDAZA {

	/// <summary>
	/// instance is the T that woke last.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
		public static T instance;

		void Awake() {
			instance = this as T;
		}
	}
}
