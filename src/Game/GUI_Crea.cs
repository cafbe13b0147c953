/*
 * Runs the block-programming editor screen, working through the static
 * PlayerRobot.last_active_status_game. Start rebuilds the grid for free making, procedure editing
 * or an activity. The play and stop buttons turn BlockGrid's blocks into LogicBlocks and hand them
 * to LogicBlockManager. Awake registers SchemeFinished with LogicBlockManager, so a scheme that
 * ends by itself still restores the play button. Leaving for the main menu or for a procedure
 * editor waits on CloseCO's close animations before the scene changes. The statics previous,
 * n_EditProcedure and procedureNames carry state between the editor scenes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using Game;
using Tutorial;

namespace Game
{
	public class GUI_Crea : MonoBehaviour 
	{
		/// <summary>
		/// Awake sets s_current to the newest instance, so static entry points such as ExitMainMenu
		/// act on the live screen.
		/// </summary>
		[Space(10)]
		public static GUI_Crea s_current;
		/// <summary>
		/// SetNew_ROBOT sets this build identifier, and Start reads it for the title and for the
		/// per-robot folder that holds procedure files.
		/// </summary>
		public static string ROBOT;

		public Button play, stop,rubber,pencil,save,load;
		public Sprite _sprite_learn;
        public Image _img_title;        
        private Animator _anim;
        [SerializeField]
        private Animator _grid_anim;
        /// <summary>
        /// Mirrors BlockGrid.instance.deleting; ToggleDeleteMode flips it and Start resets it to
        /// false.
        /// </summary>
        private bool _status_cancel = false;

		/// <summary>
		/// The status held before a procedure edit began; BackToEdit and the CANCEL branch of
		/// SaveProcedureCallback restore it.
		/// </summary>
		static STATUS_GAME previous;
		/// <summary>
		/// 1-based procedure index: for 2, Start reads "…/current_&lt;ROBOT&gt;/P2.prc" and uses
		/// procedureNames[1].
		/// </summary>
		public static int n_EditProcedure=0;
        /// <summary>
        /// Four slots that InitProcedures fills with "P1" to "P4".
        /// </summary>
        public static string[] procedureNames = new string[4];
		/// <summary>
		/// Start clears this flag; when it is set and no tutorial runs, leaving an edit asks
		/// whether to save.
		/// </summary>
		public static bool dirtyProcedure=false;

        private void Awake()
		{  
			LogicBlockManager.onSchemeFinishedEventDelegate = SchemeFinished;
			s_current = this;
			Block.s_support_drag_parent = transform.Find("TEMP_PARENT");
		}

		bool isPlaying
		{
			get{return LogicBlockManager.isPlaying;}
		}

      

        /// <summary>
        /// Leaves delete mode only when animator layer 0 is in state "tab_closed"; in any other
        /// state the click does nothing.
        /// </summary>
        public void PencilClick()
		{            
            if (_anim == null) {                
                _anim = transform.GetComponent<Animator>();
            }            
            if (_anim.GetCurrentAnimatorStateInfo (0).IsName ("tab_closed")) {                
                _anim.SetBool ("delete_mode", false);
				_anim.SetTrigger ("close_delete");
                ToggleDeleteMode();
            }

		}
        
		/// <summary>
		/// Enters delete mode only when no scheme is running and the animator is in "TabAnim".
		/// </summary>
		public void RubberClick()
		{
            if (isPlaying)
                return; 
            if (_anim == null) {                
                _anim = transform.GetComponent<Animator>();
            }            
            if (_anim.GetCurrentAnimatorStateInfo (0).IsName ("TabAnim")) {                
                _anim.SetBool ("delete_mode", true);
                ToggleDeleteMode();
            }          
		}

		/// <summary>
		/// Flips the mode instead of setting it, so Pencil and Rubber depend on the animator states
		/// to call it only in the right mode. While deleting, every block component is disabled
		/// along with the buttons, inputs and masked-image raycasts in its hierarchy.
		/// </summary>
		public void ToggleDeleteMode()
        {			
            _status_cancel = !_status_cancel;            
			BlockGrid.instance.deleting = _status_cancel;

			bool interactable = BlockGrid.instance.deleting==false;
			foreach (Block b in BlockGrid.instance.blockList)
			{
				b.enabled = interactable;
				SetInteractable(b.transform, interactable);
			}
		}

		/// <summary>
		/// Recurses through every descendant, not just the direct children.
		/// </summary>
		void SetInteractable(Transform t, bool state)
		{
			var button = t.GetComponent<Button>();
			if (button != null)
				button.enabled = state;

			var input = t.GetComponent<InputField>();
			if (input != null)
				input.enabled = state;

			var image = t.GetComponent<MaskedImage>();
			if (image != null)
				image.raycastTarget = state;

			foreach (Transform child in t.transform)
				SetInteractable(child, state);
		}

		/// <summary>
		/// Selects the robot for the build, then sets the title to the translated "CREA" label plus
		/// the translated build description and resets the tabs.
		/// </summary>
		public static void SetNew_ROBOT(string l_robot)
		{
			ROBOT = l_robot;
            PlayerRobot.SetSelectdRobotByBuild(ROBOT);
            string progName = PlayerRobot.GetBuildDescription (ROBOT, PlayerRobot.selected_robot);

			GUI_Main_Base.sSetTitle(Localization.getTranslation ("$001$CREA",'$') + " - " + Localization.getTranslation("" + progName,'$'));

			GUI_TabManager.ResetTab();
		}


		public void SchemeFinished ()
		{
			StopScheme();
		}

		/// <summary>
		/// With no BLE connection, this only opens the connection popup and does not run. An active
		/// tutorial or a connection that is not ready shows a popup and returns. Only otherwise
		/// does it leave realtime mode and build and start the scheme.
		/// </summary>
		public void StartScheme()
		{
			if (RobotControllerBLE.isConnected() == false) {
				GUI_Main_Base.singleton ().ToggleBLEConnection ();
				return;
			} else {
				if (BlockProgramTutorial.isActive) {
					SystemPopup.OpenSimplePopUp ("$004$TUTORIAL", "$417$L'attività non è completa.\nFinisci gli step rimanenti del tutorial prima di far partire l'attività.", TutorialRuntime.ClosePopupCallback);
					return;
				}

				if (RobotControllerBLE.isConnectionReady () == false) {
					SystemPopup.OpenSimplePopUp ("$004$TUTORIAL", "$418$Connetti il Robot prima di far partire l'attività.", TutorialRuntime.ClosePopupCallback);
					return;
				}
				RobotControllerBLE.RealtimeMode (false);
			}
            
            CreateLogic();
         
			LogicBlockManager.StartScheme();
			stop.gameObject.SetActive(true);
			play.gameObject.SetActive(false);
		}

		public void StopScheme()
		{
			LogicBlockManager.StopScheme();
			play.gameObject.SetActive(true);
			stop.gameObject.SetActive(false);
		}

		/// <summary>
		/// Works in two passes. The first clears brotherBlock on every block before any block
		/// rebuilds, so a link set during the second pass is never wiped by a later reset. An empty
		/// grid returns before Setup.
		/// </summary>
		public void CreateLogic()
		{
			var blockGrid = FindObjectOfType<BlockGrid>();
			var logicBlocks = new List<LogicBlock>();

			if (blockGrid.blockList.Count == 0) {    
				return;				
			}
			foreach (var b in blockGrid.blockList) {
				var block =b.GetComponent<LogicBlock>();
				block.brotherBlock = null;
			}

			foreach (var b in blockGrid.blockList) {
				var logicBlock = b.GetComponent<LogicBlock> ();
				logicBlock.CreateLogicFromBlock (b);
				logicBlocks.Add (logicBlock);
			}		
			var bloccoStart = FindObjectOfType<BloccoStart> ();
			LogicBlockManager.Setup (logicBlocks, bloccoStart.GetComponent<LogicBlock>());

		
		}

		/// <summary>
		/// Ignored while a scheme runs; the reset itself happens in the popup callback.
		/// </summary>
		public void ResetGrid()
		{
			if (isPlaying)
				return;

			SystemPopup.OpenQuestionPopUp ("$097$RESET", "$098$Vuoi cancellare tutto il progetto?", ResponsedResetGrid);
		}

		/// <summary>
		/// Only YES acts. In EDIT it places the input/output block and keeps files; otherwise it
		/// places a start block and deletes the current lab file.
		/// </summary>
		public void ResponsedResetGrid(RESPONSE_POPUP rp)
		{
			if(rp == RESPONSE_POPUP.YES)
			{
				BlockGrid.instance.ClearAll();
                if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT) //usato per l'edit del procedure
                {
                    BlockGrid.instance.PlaceINOUTBlock();
                }
                else
                {
                    BlockGrid.instance.PlaceStartBlock();
                    SchemeSerializer.DeleteCurrentLabFile();
                }
              
            }
           
        }

		/// <summary>
		/// Returns early when there is no PlayerRobot, which leaves dirtyProcedure unchanged.
		/// </summary>
		void Start()
        {
            _status_cancel = false;            
            
            if (PlayerRobot.s_current == null)
				return; 

            RobotDescription description = PlayerRobot.selected_robot_decription;
            string progName = PlayerRobot.GetDescriptionByID(ROBOT, description._builds);


            if (PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_FREE)
            {                
                // Resets the names to P1–P4 and the procedure drag state before the saved scheme
                // is reloaded.
                InitProcedures();
                SchemeSerializer.ReloadPreviousState();
                GUI_TabManager.s_current.ReloadProcedureTab();
                GUI_Main_Base.sSetTitle(Localization.getTranslation("$001$CREA",'$') + " - " + Localization.getTranslation("" + progName,'$'));
            }
            else if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT)
            {
                string others_path = Application.persistentDataPath;
                others_path += "/current_" + ROBOT;

                others_path += "/P" + n_EditProcedure + ".prc";
                // If no file exists, the grid stays as it is and the field shows the stored name.
                if (System.IO.File.Exists(others_path))
                {
					SchemeSerializer.DeserializePrjFromDisk(others_path, true);

					var edata = SchemeSerializer.ExtraData();
					if (edata != null && edata.Length > 0) 
					{
						// The first extra-data entry holds the procedure's name.
						var name_ = edata [0].ToString ();
						procedureNames [n_EditProcedure - 1] = name_;
					}
			
                }
                // n_EditProcedure must be between 1 and 4 at this point.
                GUI_Main_Base.s_current.procedureField.text = procedureNames[n_EditProcedure - 1];
            }
            else if (PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY)
            {                
				Debug.Log (BlockProgramTutorial.ACTIVITY);
                description = PlayerRobot.selected_robot_decription;
                // In activity mode the title comes from the learn description and the title sprite
                // switches to the learn sprite.
                progName = PlayerRobot.GetDescriptionByID(BlockProgramTutorial.ACTIVITY, description._learns);
                if (_img_title != null && _sprite_learn != null)
                    _img_title.sprite = _sprite_learn;
                GUI_Main_Base.sSetTitle(Localization.getTranslation("" + progName,'$'));

            }


            if (BlockProgramTutorial.isActive) {
                SystemPopup.ShowButtonForTutorial (true);
            } 

			dirtyProcedure = false;

        }

        void Exit()
        {
			// Saves the current state in every mode except activity.
			if (PlayerRobot.last_active_status_game != STATUS_GAME.MAKE_ACTIVITY)
			{
				SchemeSerializer.SaveCurrentState();           
			}
        }

        public static void ExitMainMenu()
        {
            s_current.ReturMainMenu();

        }

		public void ReturMainMenu()
		{
            StartCoroutine (ReturMainMenuCO());
		}

		IEnumerator ReturMainMenuCO()
		{
            // Does nothing while the FAQ popup is open.
            if (SystemPopup.isOpenFaq)
                yield break; 
            
            GUI_Main_Base.ShowExitButton (true);
            SystemPopup.ShowButtonForTutorial (false);
            StopScheme();

			if ( ( PlayerRobot.last_active_status_game == STATUS_GAME.EDIT ) ||  ( PlayerRobot.last_active_status_game == STATUS_GAME.EDIT_ACTIVITY ) )
			{
				// If the edit is unsaved, the popup callback handles leaving. Otherwise the close
				// animation plays and NO is passed to the same callback.
				if (!BlockProgramTutorial.isActive && dirtyProcedure) {
					SystemPopup.OpenQuestionPopUp ("$091$Salva il file", "$447$Salvare la procedura?", SaveProcedureCallback);
				} else {
					yield return CloseCO();
					SaveProcedureCallback (RESPONSE_POPUP.NO);
				}
			}
			else
			{                
				Debug.Log ("EXIT GUI CREA");              
                var tutorial = FindObjectOfType<BlockProgramTutorial>();
                if(tutorial != null)
                    BlockProgramTutorial.DestroyTutorial();
                

				// The state is saved and the LEDs are switched off before the main menu loads.
				Exit ();
				RobotControllerBLE.SetLeds (OpenLibPins.LEDMASK.OFF_L, OpenLibPins.LEDMASK.OFF_R);
				SceneManager.LoadScene ("scenes/MainMenu");

			}
			yield return CloseCO();
			yield return null;
		}


		/// <summary>
		/// Saves the procedure callback.
		/// </summary>
		/// <param name="rp">Rp.</param>
		public void SaveProcedureCallback(RESPONSE_POPUP rp)
		{
			// The scheme is checked before saving; on an invalid scheme the error popup's close
			// returns to the editor through BackToEdit.
			if (rp == RESPONSE_POPUP.YES)
			{

                LinkManager.Discard();
				if (SystemPopup.IsValidProcedure ()) {
					GUI_Main_Base.s_current.SaveProcedure ();
					// After a valid save the status goes back to MAKE_FREE, so the reloaded
					// CreateFlowBlock scene starts in free mode.
					PlayerRobot.last_active_status_game = STATUS_GAME.MAKE_FREE;
					SceneManager.LoadScene ("CreateFlowBlock");
				} else {
					SystemPopup.OpenSimplePopUp ("$412$ERRORE", "$448$Impossibile salvare la procedura, non è consentito lasciare blocchi terminali che non siano condizioni", BackToEdit);
				}
			}
			else if (rp == RESPONSE_POPUP.CANCEL)
			{
				// NO is CANCEL, so the NO sent by ReturMainMenuCO leaves the editor as a "no" does;
				// other answers do nothing here.
				PlayerRobot.last_active_status_game = previous;

				// Editing that began from an activity returns through TutorialRuntime to the
				// activity tutorial scene.
				if (previous == STATUS_GAME.MAKE_ACTIVITY) {
					TutorialRuntime.Execute ("SwitchSceneAsync", "ActivityTutorial");
				} else {
					BackToEdit (RESPONSE_POPUP.OK);
				}
			}
		}
		// Update is called once per frame
		void Update () 
		{
			// The P key only logs the current procedure index.
			if (Input.GetKeyDown(KeyCode.P))
				Debug.Log("Editing Procedure n#" + n_EditProcedure );
		}



		public void EditProcedure(int procedure_id)
		{
            StartCoroutine(EditProcedureCO(procedure_id));
		}

		IEnumerator EditProcedureCO(int procedure_id)  
		{       
            // Ignored while a scheme runs; the switch below only logs.
            if (isPlaying)
                yield break;

            switch (procedure_id)
			{
				case 1: {
					Debug.Log("EDIT PROCEDURE 1");
					break;
				}
				case 2: {
					Debug.Log("EDIT PROCEDURE 2");
					break;
				}
				case 3: {
					Debug.Log("EDIT PROCEDURE 3");
					break;
				}
				case 4: {
					Debug.Log("EDIT PROCEDURE 4");
					break;
				}
			}

            n_EditProcedure = procedure_id;
            yield return CloseCO();
            // Exit runs before the status changes, so its activity check still sees the editor's
            // own mode.
            Exit();
            previous = PlayerRobot.last_active_status_game;
            PlayerRobot.last_active_status_game = STATUS_GAME.EDIT;
            // From an activity, the status becomes EDIT_ACTIVITY and the scene loads through
            // TutorialRuntime; otherwise it stays EDIT.
            if (previous == STATUS_GAME.MAKE_ACTIVITY) 
            {
                PlayerRobot.last_active_status_game = STATUS_GAME.EDIT_ACTIVITY;
				TutorialRuntime.Execute ("SwitchSceneAsync", "ActivityProcedure");
			}
            else
			{
                SceneManager.LoadScene("EditProcedure");
			}
            yield return null;

        }
        /// <summary>
        /// Triggers the grid and tab close animations and waits 0.9 s, so callers that yield on it
        /// change scene only after the animations play.
        /// </summary>
        IEnumerator CloseCO()
        {
            _grid_anim.SetTrigger("close");
            if (_anim == null)
            {
                _anim = transform.GetComponent<Animator>();
            }
            _anim.SetTrigger("close_tab");
            yield return new WaitForSeconds(0.9f);
        }

		/// <summary>
		/// Needs GUI_TabManager.s_current; ProcedureDrag receives 1-based indices 1 to 4.
		/// </summary>
		public static void InitProcedures()
		{
			for (int i = 0; i < procedureNames.Length;i++)
			{
				procedureNames[i] = "P" + (i + 1);
				GUI_TabManager.s_current.ProcedureDrag(i+1, false);
			}
				
		}

		public void EmptyResponse(RESPONSE_POPUP rp)
		{
			if(rp == RESPONSE_POPUP.OK)
				Debug.Log("OK!!");
		}

		/// <summary>
		/// Ignores the response, restores the earlier status and reloads the editor scene.
		/// </summary>
		public void BackToEdit(RESPONSE_POPUP rp)
		{
            LinkManager.Discard();
            PlayerRobot.last_active_status_game = previous;

			SceneManager.LoadScene("CreateFlowBlock");
		}
	}
}
