using UnityEngine;

namespace TORDAZA {
	/// <summary>
	/// Finds the bounding rectangle of pixels whose alpha is not zero, and can copy that region out
	/// as its own pixel array.
	/// </summary>
	public static class TexturesExtensions {
		public static Color32[] FindDirtyExtents(this Texture2D t, out iRect r, bool extract = false) {
			Color32[] pixels = t.GetPixels32();
			int width = t.width;
			int height = t.height;
			int pixx = pixels.Length;
			int ix = 0;
			int l = 0, t0 = 0, r0 = width, b = height;
			bool found = false;

			//Find bottom
			for (; ix < pixx; ix++) {
				if (pixels [ix].a != 0) {
					found = true;
					break;
				}
			}

			int bottom = ix;
			if (found) {
				t0 = bottom / width;
			}

			//Find top
			ix = pixx - 1;
			// Searching only down to the bottom hit means an image with one opaque pixel yields a
			// one-row extent.
			for (; ix > bottom; ix--) {
				if (pixels [ix].a != 0) {
					found = true;
					break;
				}
			}

			if (found) {
				// Plus one makes b exclusive, so height is b - t0; e.g. hits on rows 2 and 5 give
				// t0=2, b=6, height 4.
				b = ix / width + 1;
			}

			//Find left
			bool foundLeft = false;
			bool foundRight = false;

			/*
			 * This search looks for the left and right edges at the
			 * same time, it starts at the sides and increments inward
			 * this would be a much cheaper  search if the pixel data
			 * was stored as a columnfirst array or if we built
			 * a verticle array when we started extracting the img
			 */

			for (int i = 0; i < width && (!foundLeft || !foundRight); i++) {
				if (!foundLeft) {
					int rix = i;
					for (int h = 0; h < height; h++) {
						if (pixels [rix].a != 0) {
							foundLeft = true;
							break;
						}

						rix = rix + width;
					}

					if (foundLeft) {
						l = i;
					}
				}


				if (!foundRight) {
					int rix = width - i - 1;
					for (int h = 0; h < height; h++) {
						if (pixels [rix].a != 0) {
							foundRight = true;
							break;
						}
						rix = rix + width;
					}
					if (foundRight) {
						// Exclusive right edge: an opaque pixel in the last column gives r0 =
						// width.
						r0 = width - i;
					}
				}
			}

			// A fully transparent image leaves the defaults, so the rect covers the whole texture.
			r = new iRect (l, t0, r0 - l, b - t0);
			if (!extract)
				return pixels;


			int imgw = r.width;
			int imgh = r.height;
			int imgl = imgw * imgh;

			Color32[] pxi = new Color32[imgl];

			int io = 0;
			int ir = l + t0 * width;

			for (int i = 0; i < imgh; i++) {
				for (int h = 0; h < imgw; h++, io++, ir++) {
					pxi [io] = pixels [ir];
				}
				// Skip the columns outside the rect to land on the next row's left edge.
				ir += width - imgw;
			}

			return pxi;
		}

		public static iRect FindDirtyExtents(this Texture2D t) {
			iRect c = new iRect ();
			t.FindDirtyExtents (out c);

			return c;
		}
	}
}
