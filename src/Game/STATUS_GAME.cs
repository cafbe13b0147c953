namespace Game
{
	/// <summary>
	/// The lower-case names are FAQ keys; the value indexes GUI_Main_Base._sprites_title.
	/// </summary>
	public enum STATUS_GAME { NONE = 0, MAIN_MENU, REMOTE_CONTROLLER, BUILD, MAKE_FREE, MAKE_ACTIVITY, EDIT, EDIT_ACTIVITY }
}
