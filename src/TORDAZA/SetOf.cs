/*
 * Pairs an array with a count of used slots that callers keep up to date themselves.
 */
using System;

namespace TORDAZA {
	[Serializable]
	public struct SetOf<T> {
		public T[] data;
		public int count;

		public SetOf(int n = 0) {
			data = (n > 0) ? new T[n] : null;
			count = 0;
		}

		public int capacity {
			get{ return data.Length; }
			set{ Allocate (value); }
		}

		public void Allocate(int n) {
			if (count > 0 && data != null) {
				// If items are present, a request smaller than the array returns early and keeps
				// both data and count; every other path resets count to 0.
				if (n < data.Length)
					return;
				
				Array.Resize (ref data, n);
			} else {
				data = (n > 0) ? new T[n] : null;
			}

			count = 0;
		}

		public T this [int inx] {
			get{ return data [inx]; }
			set{ data [inx] = value; }
		}
	}
}
