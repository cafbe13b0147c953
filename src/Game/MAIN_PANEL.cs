namespace Game
{
	/// <summary>
	/// Parsed by name from UI strings; MAIN is the lowest.
	/// </summary>
	public enum MAIN_PANEL { MAIN = 0, BUILD, LEARN, MAKE, REMOTE_CONTROLLER }
}
