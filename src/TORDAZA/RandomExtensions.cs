namespace TORDAZA {

	public static class RandomExtensions {
		/// <summary>
		/// A float from min up to max.
		/// </summary>
		public static float Next(this System.Random r, float min, float max) {
			return (float)(min + r.NextDouble() * (max - min));
		}
	}
}
