using System.Globalization;
using UnityEngine;

namespace TORDAZA {

	/// <summary>
	/// Immediate-mode editing cursor: c is the rect of the next field, and size, right and xln move
	/// it.
	/// </summary>
	public struct Edit {
		public static GUIStyle style = new GUIStyle();
		public Rect c;

		/// <summary>
		/// A negative h keeps the height.
		/// </summary>
		public void size(float w, float h) {
			c.width = w;
			if (h >= 0) c.height = h;
		}

		public void right() {
			c.x += c.width;
		}

		/// <summary>
		/// Back to column x, lines rows down.
		/// </summary>
		public void xln(float x, int lines) {
			c.x = x;
			c.y += c.height * lines;
		}

		public void Label(string text) {
			GUI.Label(c, text, style);
		}

		// A text that does not parse keeps the value.
		public float FloatField(float v, string label = null, int id = 0) {
			float r;
			return Maths.StringAsFloat(Field(v.ToString(CultureInfo.InvariantCulture), label), out r) ? r : v;
		}

		public int IntField(int v, string label = null, int id = 0) {
			int r;
			return Maths.StringAsInt(Field(v.ToString(CultureInfo.InvariantCulture), label), out r) ? r : v;
		}

		string Field(string text, string label) {
			if (label != null) {
				Label(label);
				right();
			}
			return GUI.TextField(c, text, style);
		}
	}
}
