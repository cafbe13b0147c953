namespace Game
{
	/// <summary>
	/// UP is 0, DOWN 1 and STOP 2, in declaration order.
	/// </summary>
	public enum ARMS_MOVE { UP, DOWN, STOP }
}
