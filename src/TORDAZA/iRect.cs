namespace TORDAZA {

	/// <summary>
	/// A rect in whole pixels.
	/// </summary>
	public struct iRect {
		public int x, y, width, height;

		public iRect(int x, int y, int width, int height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
