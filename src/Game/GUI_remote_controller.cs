/*
 * Runs the remote-control scene for the selected robot. Start shows only the motor and sensor
 * panels its description calls for, enables realtime mode and fills the sound dropdown, while
 * Update lights the IR indicator each frame. Button handlers turn taps into BLE calls: a clamped
 * direction vector becomes one of eight moves or STOP, and motor, arm, sound and LED buttons pass
 * straight through, with LED patterns run by one coroutine at a time. A visible camera icon marks
 * recording and blocks other camera actions and leaving. ExitToMainMenu switches the LEDs off when
 * connected, before the delayed scene load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Game
{
	/// <summary>
	/// Dropdown option that keeps the sound's id beside its localized short name, so a selection
	/// maps back to a sound.
	/// </summary>
	public class XDDOPtionData : UnityEngine.UI.Dropdown.OptionData
	{
		public int _id = 0;

		public XDDOPtionData( SoundSource ss )
		{
			text = Localization.getTranslation( ss.short_name );
			_id = ss.id;
		}
	}

	public class GUI_remote_controller : MonoBehaviour
	{
		public static GUI_remote_controller s_current;

		public static string ROBOT;

		public GameObject _debug;

		public GameObject _sensor_ir0;
		public GameObject _sensor_ir1;

		public GameObject _arms_motor;
		public GameObject _move_motor;
		public GameObject _generic_motor;

        public GameObject _camera_layer;
        public GameObject _bkg;

        public Dropdown _dp_sound;
		public GameObject _sound_list;

        public TakeCameraScreenshot screenshot;
        public Capture videoCapture;

        public GameObject _btn_camera;
        public GameObject _btn_photo;
        public GameObject _btn_ico_camera;
        public GameObject _panel_txt_sec;

        public Button _btn_ledOn;
        public Button _btn_ledSynch;
        public Button _btn_ledFlash;
        public Button[] _btns_disable_when_videocapturing;

        /// <summary>
        /// -1 means off; 0, 1 and 2 are on, synch and flash, as set by LedToggle.
        /// </summary>
        private int ledMode = -1;
        /// <summary>
        /// Each LED mode stops this first, so only one pattern drives the LEDs.
        /// </summary>
        private Coroutine ledCoroutine;

        private Vector2 _actual_state_move;

		private int _actual_sound;

		private string _actual_sound_name;

		private Timer _timer_pinza;

		private void Start()
		{
			Debug.Log("REMOTE CONTROLLER Start()");
			s_current = this;

			_timer_pinza = new Timer();

			_debug.SetActive(false);
			_btn_ico_camera.SetActive(false);
			_actual_state_move = Vector2.zero;

			RobotDescription rd = PlayerRobot.selected_robot_decription;

			_move_motor.SetActive(rd._direct_drive_motor);
			_arms_motor.SetActive(rd._arm_motors);
			// The generic motor panel shows only when the robot has neither arm motors nor direct
			// drive.
			_generic_motor.SetActive(!rd._arm_motors && !rd._direct_drive_motor);

			_sensor_ir0.SetActive(rd._ir_0);

			RobotControllerBLE.RealtimeMode(true);

			string rt = rd._rt.ToTranslation().ToUpper();
			GUI_Main_Base.sSetTitle(Localization.getTranslation("$003$CONTROLLA", '$')+ " - " + rt);
			SoundCollector.singleton().Initialize();
			// Every source becomes an XDDOPtionData, which setActualSound relies on when it casts
			// the chosen option.
			foreach (SoundSource ss in SoundCollector.singleton().GetAllSoundSources()) _dp_sound.options.Add(new XDDOPtionData(ss));
			setActualSound();
		}

        private void Update()
        {
			RobotDescription rd = PlayerRobot.selected_robot_decription;

			if( rd == null )
				return;

			if( rd._ir_0 == true )
				_sensor_ir0.transform.Find( "light" ).gameObject.SetActive( RobotControllerBLE.CheckVisibilityIR( 0 ) == 1 );

		}
        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        public void ShowImage(bool b_show)
		{
			_debug.SetActive( b_show );
		}


		/// <summary>
		/// direction is "x,y" in integers, inverted for ANALYZER. Adding and clamping lets taps
		/// combine: state (1,0) plus "0,1" gives (1,1), UP_RIGHT; (1,1) plus "1,0" gives (2,1),
		/// clamped to (1,1); (1,0) plus "-1,0" gives (0,0), STOP.
		/// </summary>
		public void ButtonMove( string direction )
		{
			string[] value = direction.Split( ',' );
			Vector2 vector_add = new Vector2( int.Parse( value[ 0 ] ), int.Parse( value[ 1 ] ) );

			if( PlayerRobot.selected_robot == RobotType.ANALYZER )
				vector_add *= -1;

			_actual_state_move += vector_add;
			_actual_state_move = ClampDirection( _actual_state_move );

			SendMove();
		}

		public Vector2 ClampDirection( Vector2 value )
		{
			value.x = Mathf.Clamp( value.x, -1, 1 );
			value.y = Mathf.Clamp( value.y, -1, 1 );

			return value;
		}

		public void SingleMotorForward( int id ) { PlaySingleMotor( id, 1 ); }
		public void SingleMotorBack( int id ) { PlaySingleMotor( id, -1 ); }
		public void SingleMotorStop( int id ) { PlaySingleMotor( id, 0 ); }
		/// <summary>
		/// command 1, -1 or 0 reaches the motor as 1f, -1f or 0f.
		/// </summary>
		private void PlaySingleMotor( int id, int command ) {

			RobotControllerBLE.RealtimeMotorCommand(id, command == 0 ? 0f : (float)command);
		}

		/// <summary>
		/// Each axis is an integer in -1..1, so the vector is one of nine values and only (0,0)
		/// stays STOP.
		/// </summary>
		private void SendMove()
		{
			STATE_MOVE state = STATE_MOVE.STOP;

			Debug.Log( _actual_state_move );

			if( _actual_state_move == Vector2.up )
				state = STATE_MOVE.UP;

			if( _actual_state_move == Vector2.one )
				state = STATE_MOVE.UP_RIGHT;

			if( _actual_state_move == new Vector2( -1, 1 ) )
				state = STATE_MOVE.UP_LEFT;

			if( _actual_state_move == Vector2.left )
				state = STATE_MOVE.LEFT;

			if( _actual_state_move == new Vector2( -1, -1 ) )
				state = STATE_MOVE.DOWN_LEFT;

			if( _actual_state_move == Vector2.down )
				state = STATE_MOVE.DOWN;

			if( _actual_state_move == new Vector2( 1, -1 ) )
				state = STATE_MOVE.DOWN_RIGHT;

			if( _actual_state_move == Vector2.right )
				state = STATE_MOVE.RIGHT;

			Debug.Log( state.ToString() );

			RobotControllerBLE.MoveAction( state );
		}

		public void SendPinzaMotors( int pm )
		{

			// pm is cast straight to ARMS_MOVE, so button values must match the enum's numbers.
			RobotControllerBLE.RealtimeArmsCommand((ARMS_MOVE)pm);
		}

        public void GUI_PlaySound()
        {
			Debug.Log("_actual_sound :: " + _actual_sound);

			RobotControllerBLE.PlaySound( _actual_sound_name );
		}

        public void GUI_PlaySound(int soundIndex)
        {
			Debug.Log("_actual_sound :: " + soundIndex);
			RobotControllerBLE.PlaySound(soundIndex, false);
		}

		public void GUI_PlaySound( string name )
        {
			Debug.Log( "_actual_sound :: " + name );
			RobotControllerBLE.PlaySound(name);
		}

		/// <summary>
		/// Reads the option at the dropdown's current index, keeps its id and looks up the file
		/// name that GUI_PlaySound() sends.
		/// </summary>
		public void setActualSound()
		{
			XDDOPtionData option = (XDDOPtionData)_dp_sound.options[_dp_sound.value];
			_actual_sound = option._id;
			_actual_sound_name = SoundCollector.singleton().getFileNamebyID(_actual_sound);

			Debug.Log(" --- > " + _actual_sound);
		}

        /// <summary>
        /// Ignored while video capture runs. When connected it stops all coroutines, a pending
        /// LoadMainMenu included, and calls LedToggle with the current mode, which switches the
        /// LEDs off because that mode is -1 or equals ledMode; goToMain is then reset so
        /// GoToMainMenu can start over.
        /// </summary>
        public static void ExitToMainMenu()
        {
			if( s_current.videoCapture.isRunning == true )
				return;

			if(RobotControllerBLE.isConnected())
            {
				s_current.StopAllCoroutines();

				s_current.LedToggle(s_current.ledMode);
				s_current.ledMode = -1;
				s_current.goToMain = false;
			}

			s_current.GoToMainMenu();
        }

		/// <summary>
		/// Keeps LoadMainMenu from starting twice; cleared just before the scene loads.
		/// </summary>
		private bool goToMain = false;

		public void GoToMainMenu()
        {
			// A visible camera icon means recording, so leaving is refused.
			if( _btn_ico_camera.activeSelf == true )
				return;

			if( goToMain == true )
				return;

			PlayerRobot.selected_robot = RobotType.NONE;

			goToMain = true;
			StartCoroutine(LoadMainMenu());
		}

		/// <summary>
		/// After 0.6 s a hidden background is switched back on, any device camera gets
		/// PreDestroyCamera, and the end of the frame is awaited before the main menu loads.
		/// </summary>
		IEnumerator LoadMainMenu()
		{
			yield return new WaitForSeconds(0.6f);

			if (!_bkg.activeSelf)
			{
				SwitchCameraLayer();
			}

			DeviceCameraController dcc = FindObjectOfType<DeviceCameraController>();
			if( dcc != null )
				dcc.PreDestroyCamera();
			yield return new WaitForEndOfFrame();
			goToMain = false;

			SceneManager.LoadScene( "scenes/MainMenu" );
		}

		private void OnApplicationPause(bool pauseStatus)
		{
		}

        public void openPopup()
        {
            GUI_PopUp.openPopup();
        }

        public void SwitchCameraLayer()
        {
            if (_btn_ico_camera.activeSelf)
                return;

            // The photo and camera buttons show only while the background is hidden.
            _bkg.SetActive(!_bkg.activeSelf);
            _btn_photo.SetActive(!_bkg.activeSelf);
            _btn_camera.SetActive(!_bkg.activeSelf);
        }

        public void TakePhoto()
        {
            if (_btn_ico_camera.activeSelf)
                return;

            // This object is inactive during the screenshot; TakePhotoCallback reactivates it,
            // saves the image and shows the confirmation popup.
            gameObject.SetActive(false);

            screenshot.TakeScreenshot(TakePhotoCallback, true);
        }

        private void TakePhotoCallback(Texture2D photo)
        {
            gameObject.SetActive(true);
            screenshot.SaveImage();

			SystemPopup.OpenSimplePopUp("$408$Acquisizione Foto", "$409$Hai acquisito l'immagine del tuo Robot. Vai nella galleria del tuo device per vederla", ResponsedPhoto );
        }

        public static void ResponsedPhoto( RESPONSE_POPUP rp )
        {
            
        }

        /// <summary>
        /// Acts as a toggle: while recording it cancels the ten-second timer and the countdown and
        /// stops now; otherwise it plays the start sound and starts recording at the end of the
        /// frame.
        /// </summary>
        public void StartVideo()
        {
            if(_btn_ico_camera.activeSelf)
            {
				StopCoroutine( co_video );
				GUI_countdown.StopCD();

				StopCapturing();
				return;
            }

			TORDAZA.Sounds.PlayClip( "Camera_start", false );
			StartCoroutine(RealStartVideo());
        }

		/// <summary>
		/// Handle of WaitVideo, kept so a manual stop can cancel the automatic one.
		/// </summary>
		private Coroutine co_video;

		IEnumerator RealStartVideo()
		{
			yield return new WaitForEndOfFrame();

			videoCapture.StartCapturing();

			_btn_ico_camera.SetActive( true );

			co_video = StartCoroutine( WaitVideo() );
			foreach( Button b in _btns_disable_when_videocapturing )
				b.enabled = false;

			GUI_countdown.StartCD();

		}

		IEnumerator WaitVideo()
        {
			yield return new WaitForSeconds( 10f );
            StopCapturing();
        }

        private void StopCapturing()
        {
			// The timer and a manual stop both land here; the icon is hidden on the first call, so
			// capture stops and the popup shows once.
			if( _btn_ico_camera.activeInHierarchy == false )
				return;

			TORDAZA.Sounds.PlayClip( "Camera_stop", false );
			_btn_ico_camera.SetActive( false );

			videoCapture.StopCapturing();

			foreach( Button b in _btns_disable_when_videocapturing )
				b.enabled = true;

			SystemPopup.OpenSimplePopUp("$410$Acquisizione Video", "$411$Hai acquisito il filmato del tuo Robot. Vai nella galleria del tuo device per vederlo", ResponsedPhoto);
		}

		public void PlayButtonSound()
        {
			TORDAZA.Sounds.PlayClip( "Button", false );
		}

		public void PlayPhotoSound()
		{
			TORDAZA.Sounds.PlayClip( "Click_photo", false );
		}

		/// <summary>
		/// Without a connection it only asks GUI_Main_Base to toggle BLE. A negative or already
		/// active mode switches off, so tapping the lit button again turns it off: ledMode 1 with
		/// LedToggle(1) gives off and -1.
		/// </summary>
		public void LedToggle(int mode)
        {
			if(!RobotControllerBLE.isConnected())
            {
				GUI_Main_Base.singleton().ToggleBLEConnection();
				return;
            }

			if(mode < 0 || mode == ledMode)
            {
				LedOff();
				ledMode = -1;
				return;
            }

			switch(mode)
            {
				case 0:
					LedOn();
					break;
				case 1:
					LedSynch();
					break;
				case 2:
					LedFlash();
					break;
			}

			ledMode = mode;
        }

		private void LedOn()
        {
			if(ledCoroutine != null)
            {
				StopCoroutine(ledCoroutine);
				ledCoroutine = null;
			}

			RobotControllerBLE.SetLeds(1, 1);

			ResetLedBtnsStatus();
			LedBtnActive(_btn_ledOn, true);
        }

		private void LedSynch()
        {
			if(ledCoroutine != null)
            {
				StopCoroutine(ledCoroutine);
				ledCoroutine = null;
			}

			ResetLedBtnsStatus();
			LedBtnActive(_btn_ledSynch, true);

			ledCoroutine = StartCoroutine(SynchCoroutine());
		}
		/// <summary>
		/// Both LEDs are on for 0.5 s, then both off for 0.5 s, until the coroutine is stopped.
		/// </summary>
		IEnumerator SynchCoroutine()
        {
			while(true)
            {
				RobotControllerBLE.SetLeds(1, 1);
				yield return new WaitForSeconds(0.5f);

				RobotControllerBLE.SetLeds(0, 0);
				yield return new WaitForSeconds(0.5f);
			}
		}

		private void LedFlash()
        {
			if(ledCoroutine != null)
            {
				StopCoroutine(ledCoroutine);
				ledCoroutine = null;
			}

			ResetLedBtnsStatus();
			LedBtnActive(_btn_ledFlash, true);

			ledCoroutine = StartCoroutine(FlashCoroutine());
		}
		/// <summary>
		/// The two LEDs alternate every 0.5 s: first on and second off, then swapped.
		/// </summary>
		IEnumerator FlashCoroutine()
		{
			while (true)
			{
				RobotControllerBLE.SetLeds(1, 0);
				yield return new WaitForSeconds(0.5f);

				RobotControllerBLE.SetLeds(0, 1);
				yield return new WaitForSeconds(0.5f);
			}
		}

		private void LedOff()
        {
			if(ledCoroutine != null)
            {
				StopCoroutine(ledCoroutine);
				ledCoroutine = null;
			}
			RobotControllerBLE.SetLeds(0, 0);
			
			ResetLedBtnsStatus();
        }

		/// <summary>
		/// Each LED button has "On" and "Off" children shown in opposite states.
		/// </summary>
		private void LedBtnActive(Button btn, bool active)
        {
			GameObject btn_go = btn.gameObject;
			btn_go.transform.Find("On").gameObject.SetActive(active);
			btn_go.transform.Find("Off").gameObject.SetActive(!active);
        }

		private void LedBtnInteractable(Button btn, bool interact)
		{
			GameObject btn_go = btn.gameObject;
			btn_go.transform.Find("Off").gameObject.SetActive(interact);
		}

		/// <summary>
		/// Clears the highlight on all three LED buttons before one is marked.
		/// </summary>
		private void ResetLedBtnsStatus()
        {
			LedBtnActive(_btn_ledOn, false);
			LedBtnActive(_btn_ledSynch, false);
			LedBtnActive(_btn_ledFlash, false);

			LedBtnInteractable(_btn_ledOn, true);
			LedBtnInteractable(_btn_ledSynch, true);
			LedBtnInteractable(_btn_ledFlash, true);
		}

    }

}
