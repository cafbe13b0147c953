/*
 * Static helpers copy an array into a new stack, a reused stack or a new list, element by element
 * in index order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TORDAZA {
	public class Containers : MonoBehaviour {
		public static Stack<T> BuildStack<T>(T[] from_array) {
			int n = from_array.Length;
			Stack<T> s = new Stack<T> (n);

			for (int i = 0; i < n; i++) {
				// Pushing in index order leaves from_array[n-1] on top, so the first Pop returns
				// the last array element.
				s.Push (from_array [i]);
			}

			return s;
		}

		public static Stack<T> FillStack<T>(Stack<T> res, T[] from_array) {
			int n = from_array.Length;
			// Clearing first leaves only the array's elements in the same stack instance that was
			// passed in.
			res.Clear ();

			for (int i = 0; i < n; i++) {
				res.Push (from_array [i]);
			}

			return res;
		}

		public static List<T> BuildList<T>(T[] from_array) {
			int n = from_array.Length;
			List<T> l = new List<T> (n);

			for (int i = 0; i < n; i++) {
				l.Add (from_array [i]);
			}

			return l;
		}

		// Use this for initialization
		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
		
		}
	}
}
