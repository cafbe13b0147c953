using System.Collections.Generic;

namespace TORDAZA {

	/// <summary>
	/// Keys and values in two lists, in insertion order, so Unity can serialize them and an entry
	/// can be read by its position.
	/// </summary>
	[System.Serializable]
	public class SerializableDictionary<TKey, TValue> {
		public List<TKey> keys;
		public List<TValue> values;

		public SerializableDictionary(int n) {
			keys = new List<TKey>(n);
			values = new List<TValue>(n);
		}

		public int Count {
			get { return keys.Count; }
		}

		/// <summary>
		/// A missing key gives the default value.
		/// </summary>
		public TValue this[TKey key] {
			get {
				int i = FindIndex(key);
				return i < 0 ? default(TValue) : values[i];
			}
		}

		/// <summary>
		/// Position of the key, or -1.
		/// </summary>
		public int FindIndex(TKey key) {
			return keys.IndexOf(key);
		}

		public TKey GetKey(int i) {
			return keys[i];
		}

		public TValue GetValue(int i) {
			return values[i];
		}

		/// <summary>
		/// Adds the pair, or gives a key already there the new value.
		/// </summary>
		public void SafeAdd(TKey key, TValue value) {
			int i = FindIndex(key);
			if (i < 0) {
				keys.Add(key);
				values.Add(value);
			} else {
				values[i] = value;
			}
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			for (int i = 0; i < keys.Count; i++) {
				yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
			}
		}
	}
}
