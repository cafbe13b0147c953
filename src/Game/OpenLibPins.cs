namespace Game
{
	public static class OpenLibPins
	{
		/// <summary>
		/// SetLeds lights a LED for values of 1 and up, so off is 0.
		/// </summary>
		public static class LEDMASK
		{
			public const int OFF_L = 0;
			public const int OFF_R = 0;
		}
	}
}
