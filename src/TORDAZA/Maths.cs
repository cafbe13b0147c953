using System.Globalization;
using UnityEngine;

namespace TORDAZA {

	public static class Maths {
		// Numbers in text are read with the invariant culture, with a dot for the decimal point.
		public static bool StringAsFloat(string s, out float v) {
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		}

		public static bool StringAsInt(string s, out int v) {
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
		}

		/// <summary>
		/// v modulo m, wrapped into [0, m) for a negative v too.
		/// </summary>
		public static float Modf(float v, float m) {
			return v - m * Mathf.Floor(v / m);
		}

		/// <summary>
		/// Reads the 4 bytes at o as a big-endian int.
		/// </summary>
		public static int PACK4(byte[] b, int o) {
			return b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3];
		}

		/// <summary>
		/// Writes v into the 4 bytes at o, big-endian.
		/// </summary>
		public static void UNPACK4(int v, byte[] b, int o) {
			b[o] = (byte)(v >> 24);
			b[o + 1] = (byte)(v >> 16);
			b[o + 2] = (byte)(v >> 8);
			b[o + 3] = (byte)v;
		}
	}
}
