using UnityEngine;
using UnityEngine.UI;

namespace TORDAZA {
	/// <summary>
	/// Puts text into the Text on the object Find returns for "Label", else into the first Text
	/// among d's children, else does nothing.
	/// </summary>
	public static class UIExtensions {
		public static void SetLabel (this GameObject d, string txt) {
			Text t = null;
			GameObject q = d.Find ("Label", true);
			if (q != null) {
				t = q.GetComponent<Text> ();
			}
			if (t == null) {
				t = d.GetComponentInChildren<Text>();
			}
			if (t != null) {
				t.text = txt;
			}
		}
	}
}
