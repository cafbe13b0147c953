/*
 * Owns the shared title bar, BLE icons and popup buttons. Awake keeps the first instance in
 * s_current and destroys any later copy, and static helpers such as sSetTitle and ShowExitButton
 * work on that instance. The flag ble_popup_active gates both Escape handling and
 * ToggleBLEConnection. Opening the BLE popup clears the flag, and WaitForConnectionCO reports the
 * connection result.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Game;
using TORDAZA;
using Tutorial;

namespace Game
{
	public class GUI_Main_Base : MonoBehaviour 
	{
		public static GUI_Main_Base s_current;

		public bool canScan = true;

		public GameObject[] iconBle_on,iconBle_off;
		public GameObject _button_exit;
		public bool ble_popup_active;
		public Text _txt_title;
	    public Image _img_title;
	    public Sprite[] _sprites_title;
	    public InputField procedureField;


		public static GUI_Main_Base singleton ()
		{
			return s_current;
		}

		private void Awake()
		{
			if (s_current == null) {
				s_current = this;

			} else if (s_current != this) {
				Destroy (gameObject);
			}
		}

		private void Start()
		{
			SystemPopup popup = SystemPopup.s_current;
			if (RobotControllerBLE.isConnected())
				BLESwitch(true);
			else
				BLESwitch(false);
			
			ble_popup_active = true;

	    }


	    private void Update()
	    {
	        // Escape is handled only while ble_popup_active is set, so it is ignored while the BLE
	        // popup is open.
	        if(Input.GetKeyDown(KeyCode.Escape)&&ble_popup_active)
	        {
	            Debug.Log("ANDROID BACK");
	            GoBack();
	            return;
	        }
	    }

		public static void Debug_text(string str)
		{
	       
	        s_current._txt_title.text = str;
	        
		}

	    public void SetTitle(string str)
	    {
	        _txt_title.text = Localization.getTranslation( str, '$');
	    }

	    /// <summary>
	    /// The text is uppercased. The sprite index is the status enum value, and EDIT uses slot 2.
	    /// A null sprite falls back to the main panel's slot, and if that is also null the current
	    /// sprite stays.
	    /// </summary>
	    public static void sSetTitle(string str)
	    {
			s_current._txt_title.text = str.ToUpper ();

	        Sprite img;
	        if (PlayerRobot.last_active_status_game != STATUS_GAME.EDIT)
	            img = s_current._sprites_title[(int)PlayerRobot.last_active_status_game];
	        else
	            img = s_current._sprites_title[2];
	        if (img == null)
	        {
	            img = s_current._sprites_title[(int)PlayerRobot.last_active_main_panel];
	            if (img == null)
	                return;
	        }
	        
	        s_current._img_title.sprite = img;
	        s_current._img_title.SetNativeSize();        
	    }

		/// <summary>
		/// Returns if the requested state is already enabled, or if connecting is requested while
		/// the connection is ready. Otherwise the icons update before the connection toggles.
		/// </summary>
		public void StartBleConnection(bool connect = true)
		{
			if(connect == RobotControllerBLE.isConnectionEnabled())
				return;

			if(connect && RobotControllerBLE.isConnectionReady())
				return;

			BLESwitch(connect);
			RobotControllerBLE.ToggleConnection();
		}

		public void Save_Build()
		{
			if (LogicBlockManager.isPlaying)
				return;
			SystemPopup.OpenSave();
		}

		public void SaveProcedure()
		{
			if (LogicBlockManager.isPlaying)
				return;
	        SystemPopup.SaveProcedure(procedureField);
	    }

		public void Load_Build()
		{
			if (LogicBlockManager.isPlaying)
				return;
			SystemPopup.OpenLoad();
		}

		/// <summary>
		/// In EDIT this only logs, and other statuses do nothing.
		/// </summary>
		public void GoBack()
		{
			if(PlayerRobot.last_active_status_game == STATUS_GAME.MAIN_MENU)
			{
				GUI_main_menu.BackInMainMenu();
			}
			else if(PlayerRobot.last_active_status_game == STATUS_GAME.REMOTE_CONTROLLER)
			{
				GUI_remote_controller.ExitToMainMenu();
			}
			else if(PlayerRobot.last_active_status_game == STATUS_GAME.BUILD)
			{
				PlayerModelTimeline.GotoHome();
			}
			else if(PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY || PlayerRobot.last_active_status_game ==  STATUS_GAME.MAKE_FREE)
			{
				GUI_Crea.ExitMainMenu();
			}
			else if(PlayerRobot.last_active_status_game == STATUS_GAME.EDIT)
			{
				Debug.Log("RETURN TO MAKE");
			}
		}

	    public void FaqButton()
	    {
	        if (LogicBlockManager.isPlaying)
	            return;
	        SystemPopup.OpenFaqPopUp();
	    }

		public static void ShowExitButton(bool active)
		{
			s_current._button_exit.SetActive(active);
		}



		public void PlayButtonSound()
		{
			Sounds.PlayClip("Button", false);
		}

		public void PlayBackButton()
		{
			Sounds.PlayClip("Cancel", false);
		}


		public void PlayBLESwitchOn()
		{
			Sounds.PlayClip("BLE_switch_on", false);
		}

		public void PlayBLESwitchOff()
		{
			Sounds.PlayClip("BLE_switch_off", false);
		}


		public void ToggleBLEConnection()
		{
			Debug.Log("Toggle connection");
			// Clearing the flag makes repeated presses and Escape do nothing until something sets
			// it again.
			if (ble_popup_active){
				Debug.Log("OpenBle");
				ble_popup_active = false;
				SystemPopup.OpenBle();
			}
		}

		void BLEActive(bool active)
		{
			foreach(GameObject bleOn in iconBle_on)
			{
				bleOn.SetActive(active);
			}

			foreach(GameObject bleOff in iconBle_off)
			{
				bleOff.SetActive(!active);
			}
		}

		public void BLESwitch(bool connect)
		{
			BLEActive(connect);
		}

		public GUI_WaitConnection waitForConnection;
		public bool connectionFailed;

		public void WaitForConnection()
		{
			waitForConnection.gameObject.SetActive (true);
			waitForConnection.SetWaiting ();
			StartCoroutine (WaitForConnectionCO());

		}
		IEnumerator WaitForConnectionCO()
		{
			float time = 0;
			connectionFailed = false;
			// The loop runs until the popup flag is set again and at least 2 s have passed, or
			// until connectionFailed. For example, if the flag returns at 0.5 s, the wait still
			// lasts until 2 s.
			while (ble_popup_active == false || time < 2f) {
				if (connectionFailed)
					break;
				time += Time.deltaTime;
				yield return null;
			}
			if (connectionFailed) {
				ble_popup_active = true; 
				waitForConnection.SetConnectionFailed ();
			}
			else {
				waitForConnection.SetConnectionComplete ();
			}
			// The result shows for 2 s; on success this then needs GUI_remote_controller.s_current
			// to exist.
			yield return new WaitForSeconds(2.0f);
			waitForConnection.gameObject.SetActive (false);
			if (connectionFailed == false) {
				GUI_remote_controller.s_current.LedToggle (-1);
			}
		}
	}
}
