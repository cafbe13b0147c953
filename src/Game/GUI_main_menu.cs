/*
 * Runs the main menu scene. It makes sure a player object exists, fills the four robot panels with
 * localized names and sprites, and moves between main panels with animator triggers, remembering
 * the choice in PlayerRobot.last_active_main_panel. GoTo uses that remembered panel either to load
 * a scene at once or to open a two-choice popup, and the Response callbacks turn the pick into an
 * index into the robot's build or learn list. Each scene change records the new game status before
 * loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SmartLocalization;
using System.Collections.Generic;
using System.Collections;
using Tutorial;

namespace Game
{
    public class GUI_main_menu : MonoBehaviour
	{
		public static GUI_main_menu s_current;

		public Animator _animator_main;
		public GameObject _panel_robot;
		public GameObject[] _selection_panels;
		public GameObject _logo_torvedor;

		private GameObject _free_robot;

		/// <summary>
		/// Static, so it outlives scene reloads; only the first PlaySlide call of the process is
		/// silent.
		/// </summary>
		private static bool s_first_time_slide = true;

		private void Awake()
		{
			// The "PLAYER" resource is instantiated only when no player exists, so reopening the
			// menu does not duplicate it; the AudioListener line below needs PlayerRobot.s_current
			// set by then.
			if( PlayerRobot.s_current == null )
				Instantiate( Resources.Load( "PLAYER" ) );

			s_current = this;

			if( PlayerRobot.first_start == true )
				_logo_torvedor.SetActive( true );

			PlayerRobot.s_current.GetComponent<AudioListener>().enabled = true;
		}

		private void SetTranslationRobot()
		{
			// Panels are found by the names "sel robot_0" to "sel robot_3" and index i is cast to
			// RobotType, so panel order follows the enum; missing panels or labels are skipped.
			for( int i = 0; i < 4; i++ )
			{
				Transform t_panel = _panel_robot.transform.Find( "sel robot_" + i );

				if( t_panel == null )
					continue;

				Transform t_pop_txt = t_panel.Find( "robot/name/Text" );

				RobotType rt = (RobotType)i;

				if( t_pop_txt != null )
					t_pop_txt.GetComponent<Text>().text = rt.ToTranslation();
			}

			GUI_Main_Base.sSetTitle( GetTitleById( PlayerRobot.last_active_main_panel ) );
		}

		private void OnChangeLanguage( LanguageManager languageManager )
		{
			SetTranslationRobot();
		}

		private void Start()
		{
			PlayerRobot.last_active_status_game = STATUS_GAME.MAIN_MENU;

			//Prepare Free Robot

			for( int i = 0; i < 4; i++ )
			{

				Transform t_panel = _panel_robot.transform.Find( "sel robot_" + i );

				if( t_panel == null )
					continue;

				//Robot pop title

				Transform t_pop_txt = t_panel.Find( "robot/name/Text" );

				RobotType rt = (RobotType)i;
				string name = rt.ToString().ToLower();

				if( t_pop_txt != null )
					t_pop_txt.GetComponent<Text>().text = rt.ToTranslation();

				//Robot pop sprites

				Transform t_pop_img = t_panel.Find( "robot/image" );

				if( t_pop_img != null )
				{
					Image image = t_pop_img.GetComponent<Image>();

					//Load Sprite Free Robot

					Sprite s = Resources.Load<Sprite>( "sprite/" + name );
					// Without a matching sprite the placeholder is shown at half scale and the
					// panel becomes _free_robot, which MoveTo hides on the learn and build panels;
					// if several panels lack sprites, the last one is kept.
					if( s == null )
					{
						image.enabled = true;

						s = Resources.Load<Sprite>( "sprite/work_in_progress" );
						image.sprite = s;
						image.SetNativeSize();

						t_pop_img.localScale = new Vector3( 0.5f, 0.5f, 1f );
						_free_robot = t_panel.gameObject;
					}
					else
					{
						image.enabled = true;
						image.sprite = s;
						image.SetNativeSize();
						t_pop_img.localScale = new Vector3( 1f, 1f, 1f );
					}
				}

			}

			Debug.Log( " -- " + PlayerRobot.last_active_main_panel );
			if( PlayerRobot.last_active_main_panel > 0 )
				MoveTo( PlayerRobot.last_active_main_panel.ToString(), true );

			LanguageManager languageManager = LanguageManager.Instance;
			languageManager.OnChangeLanguage += OnChangeLanguage;
			// Calling the handler once right after subscribing sets the labels and title now
			// rather than on the next language change.
			OnChangeLanguage( languageManager );
		}

		public static void BackInMainMenu()
        {
			s_current.BackButton();
		}

		public void BackButton()
		{
            // One of these four states on layer 0 means a sub-panel is open, so back returns to
            // the main panel; anywhere else it asks to quit, and QuitApp quits only on YES.
            if ( _animator_main.GetCurrentAnimatorStateInfo( 0 ).IsName( "anim_enter_sel_controller" ) ||
				_animator_main.GetCurrentAnimatorStateInfo( 0 ).IsName( "anim_enter_learn" ) ||
				_animator_main.GetCurrentAnimatorStateInfo( 0 ).IsName( "anim_enter_build" ) ||
				_animator_main.GetCurrentAnimatorStateInfo(0).IsName("anim_test_sound"))
            {
				_animator_main.SetTrigger( "back" );
				PlayerRobot.last_active_main_panel = MAIN_PANEL.MAIN;
			}
			else
            {
				Debug.Log( "Application Quit" );

				SystemPopup.OpenQuestionPopUp( "$999998$Uscita", "$999997$Sei sicuro di voler chiudere la app?", QuitApp );
			}
		}

		public void QuitApp(  RESPONSE_POPUP rp )
        {
			if( rp == RESPONSE_POPUP.YES )
				Application.Quit();
		}

		public void GoToRemoteControllerSel()
		{
			RobotControllerBLE.SendActivationIR();

			PlayerRobot.last_active_status_game = STATUS_GAME.REMOTE_CONTROLLER;

			SceneManager.LoadScene( "scenes/RemoteController" );
		}

		public void GoToTestAudio()
        {
			if( _animator_main.GetCurrentAnimatorStateInfo( 0 ).IsName( "anim_enter_main" ) )
			{
				_animator_main.SetTrigger( "test_sound" );
			}
		}

		/// <summary>
		/// n indexes the selected robot's _builds; its _id_activity goes to GUI_Crea.ROBOT before
		/// the CreateFlowBlock scene loads, and GoTo uses the default 0 when no popup is shown.
		/// </summary>
		public void GoToMake( int n = 0 )
		{
			RobotControllerBLE.SendActivationIR();

			RobotDescription robotDesc = PlayerRobot.selected_robot_decription;
			RobotDefinition robotDef = robotDesc._builds[n];
			GUI_Crea.ROBOT = robotDef._id_activity;

			PlayerRobot.last_active_status_game = STATUS_GAME.MAKE_FREE;

			SceneManager.LoadScene( "scenes/CreateFlowBlock" );
		}

        public void openPopup()
        {
            SystemPopup.OpenSimplePopUp("Prova", "Prova", Response);
        }

        public void Response( RESPONSE_POPUP rp )
        {

        }

		/// <summary>
		/// Set by GoToViewer and not cleared here, so later calls do nothing until the scene is
		/// replaced.
		/// </summary>
		private bool gotoTimeline = false;

		public void GoToViewer( Text text )
		{
			if( gotoTimeline == true )
				return;

			gotoTimeline = true;

			// Spaces are removed from the label to form the model key, e.g. "A B" becomes "AB".
			LoaderModelTimeline.MODEL_SELECTED = text.text.Replace( " ", string.Empty );
			StartCoroutine( LoadTimeLine() );
		}

		IEnumerator LoadTimeLine()
        {
			yield return new WaitForSeconds( 0.5f );

			PlayerRobot.last_active_status_game = STATUS_GAME.BUILD;

			SceneManager.LoadScene( "TIMELINE/Viewer" );
		}

		public void MoveTo( string s_mp )
		{
			MoveTo( s_mp, false );
		}

		private void MoveTo( string s_mp, bool start )
		{
			// Enum.Parse takes a member name or its numeric string and throws on anything else;
			// Start passes ToString(), which gives the name.
			MAIN_PANEL mp = (MAIN_PANEL)System.Enum.Parse( typeof( MAIN_PANEL ), s_mp );

			if( mp == MAIN_PANEL.LEARN || mp == MAIN_PANEL.BUILD )
				_free_robot.SetActive( false );
			else
				_free_robot.SetActive( true );

			// Every panel change fires this trigger; the start flag adds "_start", giving
			// "remote_controller_start" for the restore done in Start.
			string s_trigger = "remote_controller";
			if( start == true )
				s_trigger += "_start";

			_animator_main.SetTrigger( s_trigger );
			PlayerRobot.last_active_main_panel = mp;

			GUI_Main_Base.sSetTitle( GetTitleById( mp ) );
		}

		private string GetTitleById( MAIN_PANEL mp )
        {
			if( mp == MAIN_PANEL.BUILD )
				return Localization.getTranslation( "$000$COSTRUISCI", '$' );
			else if( mp == MAIN_PANEL.LEARN )
				return Localization.getTranslation( "$002$IMPARA", '$' );
			else if( mp == MAIN_PANEL.REMOTE_CONTROLLER )
				return Localization.getTranslation( "$003$CONTROLLA", '$' );
			else
				return Localization.getTranslation( "$001$CREA", '$' );
		}

		/// <summary>
		/// Index 4 or more clears the selection, e.g. GoTo(4) sets NONE. With MAKE or
		/// REMOTE_CONTROLLER remembered, or with the FREE robot, the matching scene opens at once
		/// using entry 0; otherwise a popup offers the first two learn or build entries.
		/// </summary>
		public void GoTo( int n_robot )
		{
			RobotType rt = (RobotType)n_robot;

			if( (int)rt >= 4 )
			{
				PlayerRobot.selected_robot = RobotType.NONE;
				return;
			}

			PlayerRobot.selected_robot = rt;
			GUI_remote_controller.ROBOT = string.Empty;

			if( PlayerRobot.last_active_main_panel == MAIN_PANEL.MAKE ||
				PlayerRobot.last_active_main_panel == MAIN_PANEL.REMOTE_CONTROLLER ||
				PlayerRobot.selected_robot == RobotType.FREE )
            {

				if( PlayerRobot.last_active_main_panel == MAIN_PANEL.BUILD )
				{
					SetBuild();
					return;
				}
				else if( PlayerRobot.last_active_main_panel == MAIN_PANEL.MAKE )        
				{
					GoToMake();
					return;
				}
				else if( PlayerRobot.last_active_main_panel == MAIN_PANEL.REMOTE_CONTROLLER )
				{
					GoToRemoteControllerSel();
					return;
				}
				
			}
			else
			{

				System.Action<RESPONSE_POPUP> callback_pop_up = ResponseSelectBuild;
				string popup_message = "$437$SELEZIONA IL ROBOT";

				GameObject b1 = GetLearnButton( 0, PlayerRobot.last_active_main_panel == MAIN_PANEL.BUILD );
				GameObject b2 = GetLearnButton( 1, PlayerRobot.last_active_main_panel == MAIN_PANEL.BUILD );

				if( PlayerRobot.last_active_main_panel == MAIN_PANEL.LEARN )
				{
					// On the learn panel the prompt changes and the pick goes to
					// ResponseSelectActivity; on the build panel ResponseSelectBuild keeps it.
					popup_message = "$039$SELEZIONA L'ATTIVITà";
					popup_message = popup_message.ToUpper();
					callback_pop_up = ResponseSelectActivity;
				}

				if( PlayerRobot.last_active_main_panel == MAIN_PANEL.MAKE )
				{
					callback_pop_up = ResponseSelectMake;
				}

				if( PlayerRobot.last_active_main_panel == MAIN_PANEL.REMOTE_CONTROLLER )
				{
					callback_pop_up = ResponseSelectController;
				}
				

				SystemPopup.OpenSelect( popup_message, b1, b2, callback_pop_up );

			}

		}

		public void ResponseSelectController( RESPONSE_POPUP rp )
		{
			if( rp == RESPONSE_POPUP.CLOSE )
				return;

			GoToRemoteControllerSel();
		}

		public void ResponseSelectActivity( RESPONSE_POPUP rp )
		{
			if( rp == RESPONSE_POPUP.CLOSE )
				return;

			int n = 0;

			// CLOSE is ignored; SELECT_B picks slot 1 and any other response picks slot 0, as in
			// the other popup callbacks.
			if( rp == RESPONSE_POPUP.SELECT_B )
				n = 1;

			string _selected = PlayerRobot.selected_robot_decription._learns[n]._id_activity;
			BlockProgramTutorial.ACTIVITY = _selected;

			// The learn slot also picks the build for GUI_Crea.ROBOT; if the build list is
			// shorter, e.g. one entry with n = 1, build 0 is used.
			if( n >= PlayerRobot.selected_robot_decription._builds.Length )
				n = 0;

			GUI_Crea.ROBOT = PlayerRobot.selected_robot_decription._builds[n]._id_activity;
			 
			PlayerRobot.last_active_status_game = STATUS_GAME.MAKE_ACTIVITY;

			UnityEngine.SceneManagement.SceneManager.LoadScene( "scenes/ActivityTutorial" );

		}

		private GameObject GetLearnButton( int i, bool build = false )
		{
			if( i < 0 || i > 2 )
				return null;

			RobotDescription robotDesc = PlayerRobot.selected_robot_decription;

			RobotDefinition robotDef = robotDesc._learns[i];

			if( build == true )
				robotDef = robotDesc._builds[i];

			// Each call creates a new copy of the generic selection prefab, set up with the sprite
			// path "sprite/" plus the definition's image and with its description.
			GameObject selection = Resources.Load( "Prefabs/sel_generic" ) as GameObject;
			selection = Instantiate( selection );
			SelectGeneric sg = selection.transform.GetComponent<SelectGeneric>();

			if( sg != null )
				sg.SetupSelection( "sprite/" + robotDef._image, robotDef._description );

			return selection;
		}

		public void SetBuild( int n = 0 )
		{
			RobotDescription robotDesc = PlayerRobot.selected_robot_decription;
			RobotDefinition robotDef = robotDesc._builds[n];
			LoaderModelTimeline.MODEL_SELECTED = robotDef._id_activity;

			StartCoroutine( LoadTimeLine() );
		}
        public void ResponseSelectBuild( RESPONSE_POPUP rp )
        {
			if( rp == RESPONSE_POPUP.CLOSE )
				return;

			int n = 0;

			if( rp == RESPONSE_POPUP.SELECT_B )
				n = 1;

			SetBuild( n );
		}

		public void ResponseSelectMake( RESPONSE_POPUP rp )
		{
			if( rp == RESPONSE_POPUP.CLOSE )
				return;

			int n = 0;

			if( rp == RESPONSE_POPUP.SELECT_B )
				n = 1;

			GoToMake( n );
		}

		public void PlaySlide()
        {
			// The first call only clears the flag, so the sound plays from the second call on.
			if( s_first_time_slide == true )
			{
				s_first_time_slide = false;
				return;
			}

			TORDAZA.Sounds.PlayClip( "slide", false );
		}

		public void PlayClick()
		{
			TORDAZA.Sounds.PlayClip( "Button", false );
		}
	}
}
