/*
 * Runs a guided block-programming tutorial on top of TutorialRuntime. It loads a saved project
 * from streaming assets into SchemeSerializer, then takes its serialized blocks and links in
 * order. A placement step shows a faded ghost block and a moving hand; a link step pings the two
 * target slots. The place and link callbacks compare the user's action with the next serialized
 * object: a mismatch is rejected with a popup, and a match marks the step done and advances.
 * Static fields keep the project, the bookmark and the activity flags across scene loads, so
 * moving between the activity scene and the procedure-editing scene can bring back progress.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TORDAZA;

namespace Tutorial
{
    public class BlockProgramTutorial : TutorialRuntime
    {
        #region VARIABLES
        /// <summary>
        /// Folder name of the activity under Programs. StartTutorial strips "Attivita" from it and
        /// parses the rest as a 1-based tutorial number, so "Attivita3" loads tutorials[2].
        /// </summary>
        public static string ACTIVITY;

        SchemeSerializer scheme;
        /// <summary>
        /// Set only after a correct placement. GetObject uses it to pick "Param" objects under this
        /// block, and TooltipClosed toggles its conditions.
        /// </summary>
        Block lastBlockPlaced;
        /// <summary>
        /// lastGhost is the faded preview made by CreateGhostOnGrid. lastHand is the Image on the
        /// inner HAND object; Update moves that object's parent from handFrom to handTo once per
        /// handTimer cycle.
        /// </summary>
        GameObject lastGhost;
        Image lastHand;
        Transform handFrom, handTo;
        Timer handTimer = new Timer();

        /// <summary>
        /// True while the two link slots in start and end are pinging. Update then loops linkTimer
        /// and passes its progress to the slots.
        /// </summary>
        bool linkSelected = false;
        LinkSlot start, end;
        Timer linkTimer = new Timer();
        /// <summary>
        /// tooltipOpened is set by OnTooltipOpened and used once by TooltipClosed, so conditions
        /// are turned off only after a tooltip this component was told about.
        /// </summary>
        bool popUpTutorial = false, tooltipOpened;

        [SerializeField]
        GameObject button_play;

        /// <summary>
        /// Static so it survives scene loads. It holds the project taken from the scheme before a
        /// scene switch or SkipEdit, and is cleared in EndState and DestroyTutorial.
        /// </summary>
        static SerializableProject savedPrj;

        /// <summary>
        /// Set true when Init starts a tutorial and cleared by EndState and DestroyTutorial.
        /// EndState highlights the play button only while it is still true.
        /// </summary>
        static bool tutorialValid = false;
        public static bool isActivity
        {
            get { return tutorialValid; }
        }

        public static bool isActive
        {            
            get { return instance != null && instance.enabled && !tutorialEnded; }
        }

        public static bool isEnableDrag
        {
            // Dragging is blocked only while an instance exists that is disabled during a valid
            // tutorial; it is allowed while the component is enabled or when no tutorial is
            // running.
            get { return instance != null && (instance.enabled || !tutorialValid); }
        }

        public static bool isActivityEnded        
        {
            get { return instance != null && tutorialEnded; }
        }

        public static bool isActivitySkipped
        {
            get { return instance != null && forceEnd; }
        }

        /// <summary>
        /// -1 means no bookmark is saved. StartTutorial and LoadSceneAsync restore the bookmark
        /// only when both values are &gt;= 0. EndState and DestroyTutorial reset them to 0, so a
        /// later start restores the bookmark {0, 0}.
        /// </summary>
        static int savedNB = -1;
        static int savedNL = -1;


        /// <summary>
        /// Set when the edit scene loaded P1 or P2. The next start in make mode then reloads
        /// procedure index 0 or 1 from disk.
        /// </summary>
        bool editedP1 = false, editedP2 = false;

        /// <summary>
        /// While above zero, CallbackBlockPlaced deletes any placed block and CallbackLinkCreating
        /// refuses every link.
        /// </summary>
        float inputField = -1;

        public static bool activityExit;
        #endregion

        #region ACTIONS
        /// <summary>
        /// Action names given to the base runtime through GetTrueActionTypes.
        /// </summary>
        string[] actions = new string[] { "NONE", "CLICK", "HIGHLIGHT", "INPUT", "PLACE", "LINK", "EDIT" };

        #endregion

        #region CALLBACKS
        /// <summary>
        /// Records that a tooltip opened, so the next OnTooltipClosed also turns off the last
        /// block's conditions.
        /// </summary>
        public void OnTooltipOpened()
        {
            tooltipOpened = true;
        }

        public void OnTooltipClosed()
        {
            TooltipClosed();
        }

        /// <summary>
        /// Returns false when the placement is rejected; the block has already been deleted by
        /// then.
        /// </summary>
        public bool BlockPlaced(Block b, Vector2 pos)
        {
            return CallbackBlockPlaced(b, pos);
        }

        public bool LinkCreating(LinkSlot IN, LinkSlot OUT)
        {
            return CallbackLinkCreating(IN, OUT);
        }
        #endregion

        #region DRAGBLOCK AND LINK FUNCTIONS
        /// <summary>
        /// Clears all static progress and destroys the singleton's GameObject. instance must be
        /// non-null.
        /// </summary>
        public static void DestroyTutorial()
        {
            Debug.Log("DestroyTutorial");

            savedNB = savedNL = 0;

            savedPrj = null;
            tutorialValid = false;
            ResetTutorial();
            Destroy(instance.gameObject);
        }
        #endregion

        #region TUTORIAL LOGIC
        /// <summary>
        /// Makes sure the object has a TutorialObject, clears its registered flag and calls
        /// EnableTO. A null object is ignored.
        /// </summary>
        public void InitTutorialObject(GameObject go)
        {
            if (go == null) return;

            TutorialObject to = go.GetComponent<TutorialObject>();
            if (to == null) to = go.AddComponent<TutorialObject>();
            if (to.registered)
            {
                to.registered = false;
            }
            to.EnableTO();
        }

        SerializedBlock deserializedBlock = null;
        /// <summary>
        /// Reads the next serialized object as a block, shows its ghost at the target cell, and
        /// starts a hand moving from the current step's subject toward that ghost.
        /// </summary>
        public void PlaceGhost()
        {
            deserializedBlock = scheme.GetNextSerializedObject() as SerializedBlock;
            CreateGhostOnGrid(deserializedBlock);
            CreateDragHand(tutorialRegister[currentStep.subjectId].transform, lastGhost.transform);
        }

        /// <summary>
        /// Needs start and end, which GetNextTutorialObject fills from the next serialized link.
        /// Makes both slots interactive and starts their 0.8 s ping loop.
        /// </summary>
        public void EnableTargetSlots()
        {
            linkSelected = true;
            linkTimer.Start(0.8f);
            EnableObject(start.gameObject, true);
            EnableObject(end.gameObject, true);

            start.StartPing();
            end.StartPing();
        }
        #endregion

        #region SCENE MANAGEMENT
        /// <summary>
        /// When leaving the edit scene, saves the project and the bookmark, with the first bookmark
        /// entry lowered by one: {5, 2} is saved as savedNB 4, savedNL 2.
        /// </summary>
        public void SwitchSceneAsync(string sceneName)
        {
            if (PlayerRobot.last_active_status_game == STATUS_GAME.EDIT_ACTIVITY)
            {
                int[] bookmark = scheme.Bookmark;
                savedNB = bookmark[0] - 1;
                savedNL = bookmark[1];
                savedPrj = scheme.Project;            
            }
            StartCoroutine(LoadSceneAsync(sceneName));
        }

        AsyncOperation asyncLoadLevel;
        /// <summary>
        /// Polls each frame until the scene is loaded, hides every object tagged "NoTutorial", then
        /// either restores the saved state and skips (forced end) or starts the tutorial and moves
        /// to the first step.
        /// </summary>
        IEnumerator LoadSceneAsync(string sceneName)
        {
            asyncLoadLevel = SceneManager.LoadSceneAsync(sceneName);
            while (!asyncLoadLevel.isDone)
            {
                yield return null;
            }
            Debug.Log("SCENE " + sceneName + " LOADED");
            GameObject[] gos = GameObject.FindGameObjectsWithTag("NoTutorial");
            foreach(GameObject g in gos)
            {
                g.SetActive(false);
            }

            if(forceEnd)
            {                                
                // On a forced end, the project and bookmark saved before the switch are put back
                // before skipping, so the rest of the tutorial state is not rebuilt from disk.
                if (savedPrj != null) scheme.Project = savedPrj;
                if (savedNB >= 0 && savedNL >= 0) scheme.Bookmark = new int[] { savedNB, savedNL };

                // After a forced end the back button is hidden in the newly loaded scene.
                GameObject btnBack = GetObject("Tutorial", "button_back");                            
                if(btnBack != null)
                {
                    Debug.Log("BACK FOUND!");
                    btnBack.SetActive(false);
                }
                else
                {
                    Debug.Log("BACK NOT FOUND!");
                }

                SkipTutorial();
            }
            else if (StartTutorial()) NextStep();
        }

        /// <summary>
        /// Destroys only the hand's Image component and forgets it, which stops the hand animation
        /// in Update, then deserializes the next step at once.
        /// </summary>
        public void ForceDeserializeStep()
        {
            if (lastHand != null)
            {
                Destroy(lastHand);
                lastHand = null;
            }
            Debug.Log("ForceDeserializeStep " + TutorialRuntime.stepIndex);
            scheme.DeserializeNextStep();
        }

        /// <summary>
        /// Same as ForceDeserializeStep's deserialization, but delayed until the end of the current
        /// frame.
        /// </summary>
        IEnumerator DeserializeCoroutine()
        {
            yield return new WaitForEndOfFrame();
            scheme.DeserializeNextStep();
        }
        #endregion

        #region GRAPHICS
        /// <summary>
        /// Takes a snapshot of the project and bookmark, reloads procedures 0 and 1 from the
        /// activity folder, then puts the snapshot back, so only the reloaded procedure data
        /// changes.
        /// </summary>
        public void SkipEdit()
        {
            savedPrj = scheme.Project;
            int[] bookmark = scheme.Bookmark;
            SchemeSerializer.ReloadSingleProcedure(Application.streamingAssetsPath + "/Programs/" + ACTIVITY + "/", 0);
            SchemeSerializer.ReloadSingleProcedure(Application.streamingAssetsPath + "/Programs/" + ACTIVITY + "/", 1);
            scheme.Project = savedPrj;
            scheme.Bookmark = bookmark;
        }
        #endregion

        #region BEHAVIOUR
        public override void Awake()
        {
            base.Awake();
        }


        /// <summary>
        /// Starts disabled, so the place and link callbacks let every action through. Only after
        /// StartTutorial succeeds does it hide "NoTutorial" objects, disable all TutorialObjects,
        /// set tutorialValid and enabled, and run the tutorial.
        /// </summary>
        public override void Init()
        {
            enabled = false;
            scheme = FindObjectOfType<SchemeSerializer>();
            if (StartTutorial())
            {
                GameObject[] gos = GameObject.FindGameObjectsWithTag("NoTutorial");
                foreach (GameObject g in gos)
                {
                    g.SetActive(false);
                }
                
                TutorialObject[] tos = FindObjectsOfType<TutorialObject>();
                foreach (TutorialObject to in tos)
                {
                    to.enabled = false;
                }

                tutorialValid = enabled = true;
                SystemPopup.ShowButtonForTutorial(true);
                RunTutorial();
            }
        }

        private void Update()
        {
            if (lastHand != null)
            {
                // When a sweep finishes, SetHandTimer restarts it with a fresh duration and checks
                // again whether the hand should be visible.
                if(handTimer.Update()) SetHandTimer();
                // Position uses progress × 1.2, so the hand reaches the target at about 83% of the
                // cycle and stays there while it fades.
                float t = Mathf.Clamp01(handTimer.progress * 1.2f);                
                RectTransform r = handFrom.GetComponent<RectTransform>();
                // Moves the start point from handFrom's pivot to its centre. With pivot (0, 1) and
                // size (100, 40) the offset is (-50, 20), then scaled by this transform's local
                // scale.
                Vector3 offset = new Vector3((r.pivot.x - 0.5f) * r.sizeDelta.x, (r.pivot.y - 0.5f) * r.sizeDelta.y, 0);
                offset.x *= transform.localScale.x;
                offset.y *= transform.localScale.y;
                lastHand.transform.parent.position = Vector3.Lerp(handFrom.position - offset, handTo.position, t);

                Color col = lastHand.color;
                // Fades in over the first 20% of the cycle and out over the last 20%. At progress
                // 0.1 alpha is 0.5, at 0.9 it is 0.5, and between those it is 1.
                col.a = handTimer.progress < 0.2f ? Mathf.Lerp(0, 1, handTimer.progress * 5) : (handTimer.progress > 0.8f ? Mathf.Lerp(1, 0, (handTimer.progress - 0.8f) * 5) : 1);

                lastHand.color = col;
            }

            if (linkSelected)
            {
                // Restarts linkTimer with the same duration each time it completes, so the slots
                // ping until a link is made.
                if (linkTimer.Update()) linkTimer.Start(linkTimer.duration);
                SelectCurrentLinkSlots(linkTimer.progress);
            }
        }
        #endregion        

        #region TUTORIAL



        /// <summary>
        /// An out-of-range index is ignored and currentTutorial stays as it was.
        /// </summary>
        public override void LoadTutorial(int index)
        {
            if (index >= tutorials.Count)
            {
                return;
            }
            currentTutorial = tutorials[index];

            Debug.Log("CURR_TUT :: " + index);
        }

        public override void RunTutorial()
        {
            base.RunTutorial();
        }

        public override void EndTutorial()
        {
            base.EndTutorial();
            EndState();
        }

        /// <summary>
        /// Steps stop advancing once the activity has ended.
        /// </summary>
        public override void NextStep()
        {
            if (isActivityEnded) return;
            else base.NextStep();
        }

        /// <summary>
        /// In the edit scene, a skip sets forceEnd, switches the status to make mode and loads
        /// "ActivityTutorial"; LoadSceneAsync then restores progress and skips there. Other states
        /// use the base skip.
        /// </summary>
        public override void SkipTutorial()
        {
            if (UITooltip.IsOpen()) UITooltip.CloseTooltip();
            if(PlayerRobot.last_active_status_game == STATUS_GAME.EDIT_ACTIVITY)
            {
                forceEnd = true;
                PlayerRobot.last_active_status_game = STATUS_GAME.MAKE_ACTIVITY;
                SwitchSceneAsync("ActivityTutorial");
            }
            else base.SkipTutorial();
        }


        /// <summary>
        /// Prepares the object of the step after stepIndex. It returns early on a forced end, on a
        /// missing next step (logging an error), and on NONE or NEW_PHASE steps.
        /// </summary>
        public override void GetNextTutorialObject()
        {
            if (forceEnd) return;

            if (stepIndex + 1 >= currentTutorial.steps.Count)
            {
                Debug.LogError("INDEX OUT OF RANGE");
                return;
            }

            Step next = currentTutorial.steps[stepIndex + 1];
            if (next.stepType == StepType.NONE || next.stepType == StepType.NEW_PHASE) return;

            GameObject go = GetObject(next.tag, next.nameInScene);
            InitTutorialObject(go);
            // No scene object matched. If the next serialized object is a link, its two slots are
            // resolved into start and end, and the start slot is made a tutorial object.
            if(go == null)
            {
                object obj = scheme.GetNextSerializedObject();
                if (obj is SerializedLink)
                {
                    Debug.Log("LINK DETECTED");
                    SerializedLink link = obj as SerializedLink;
                    LinkSlot[] slots = scheme.GetDeserializeLinkSlots(link);
                    start = slots[0];
                    end = slots[1];
                    Debug.Log("LINK IN: " + start.name);
                    Debug.Log("LINK OUT: " + end.name);
                    InitTutorialObject(start.gameObject);
                }
            }
            
        }

        #region METODI SOVRASCRITTI

        public override void OpenTutorialTooltip(string displayText)
        {
            TutorialTooltip.OpenTooltip(displayText);
        }

        public override void PointerUpCallback(MonoBehaviour comp)
        {
            base.PointerUpCallback(comp);
        }

        public override string[] GetTrueActionTypes()
        {
            return actions;
        }

        /// <summary>
        /// Turns input components on or off on the object and its direct children, and the Block on
        /// its parent. Children get only their Button and InputField toggled; deeper descendants
        /// are left as they are.
        /// </summary>
        protected override void EnableObject(GameObject go, bool value)
        {
            DraggableInstantiator di = go.GetComponent<DraggableInstantiator>();
            if (di != null) di.enabled = value;

            Block b = go.GetComponent<Block>();
            if (b != null) b.enabled = value;

            EventTrigger et = go.GetComponent<EventTrigger>();
            if (et != null) et.enabled = value;

            Button btn = go.GetComponent<Button>();
            if (btn != null) btn.enabled = value;

            InputField ifld = go.GetComponent<InputField>();
            if (ifld != null) ifld.enabled = value;

            foreach (Transform child in go.transform)
            {
                btn = child.GetComponent<Button>();
                if (btn != null) btn.enabled = value;

                ifld = child.GetComponent<InputField>();
                if (ifld != null) ifld.enabled = value;
            }

            Transform parent = go.transform.parent;
            b = parent.GetComponent<Block>();
            if (b != null) b.enabled = value;
        }

        #endregion
        #endregion

        #region STATES
        /// <summary>
        /// Returns false only when the project or procedure file cannot be loaded. If the status is
        /// neither make nor edit mode, both loading branches are skipped and only the shared setup
        /// at the end runs.
        /// </summary>
        public bool StartTutorial()
        {
            if(PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY)
     		{
                // Make mode loads the whole activity project from "<ACTIVITY>.lab".
                if (!SchemeSerializer.DeserializePrjFromDisk(Application.streamingAssetsPath + "/Programs/" + ACTIVITY + "/" + ACTIVITY + ".lab", false))
                {
                    Debug.Log("SAVEGAME TUTORIAL INESISTENTE");
                    return false;
                }
                Debug.Log("MAKE_ACTIVITY TUTORIAL");

                string activity = ACTIVITY.Replace("Attivita", string.Empty);
                LoadTutorial(int.Parse(activity) - 1);
                // Procedure index 0 matches P1 and index 1 matches P2, as set by the edit branch
                // below.
                if (editedP1) SchemeSerializer.ReloadSingleProcedure(Application.streamingAssetsPath + "/Programs/" + ACTIVITY + "/", 0);
                if (editedP2) SchemeSerializer.ReloadSingleProcedure(Application.streamingAssetsPath + "/Programs/" + ACTIVITY + "/", 1);

                // Puts back the bookmark and project saved before the last scene switch, so the
                // tutorial resumes where the edit scene left it.
                if (savedNB >= 0 && savedNL >= 0)
                {
                    scheme.Bookmark = new int[] { savedNB, savedNL };
                    Debug.Log("LOADED NUMBERS: " + savedNB + " --- " + savedNL);
                }
                if (savedPrj != null)
                { 
                    scheme.Project = savedPrj;
                }
            }
            else if(PlayerRobot.last_active_status_game == STATUS_GAME.EDIT_ACTIVITY)
            {
                // Edit mode hides the exit button, turns off the back button's TutorialObject and
                // loads the single procedure file "P<n>.prc".
                GUI_Main_Base.ShowExitButton(false);
                GameObject btnBack = GetObject("Tutorial", "button_back");
                TutorialObject to = btnBack.GetComponent<TutorialObject>();
                if (to == null) to = btnBack.AddComponent<TutorialObject>();
                to.enabled = false;

                string path = Application.streamingAssetsPath + "/Programs/" + ACTIVITY + "/";
                if (!SchemeSerializer.DeserializePrjFromDisk(path + "P" + GUI_Crea.n_EditProcedure + ".prc", false))
                {
                    Debug.Log("PROCEDURA TUTORIAL INESISTENTE");
                    return false;
                }                
                Debug.Log("EDIT TUTORIAL " + GUI_Crea.n_EditProcedure);
                GUI_Main_Base.s_current.procedureField.text = "P" + GUI_Crea.n_EditProcedure;
                if (GUI_Crea.n_EditProcedure == 1) editedP1 = true;
                if (GUI_Crea.n_EditProcedure == 2) editedP2 = true;
            }

            Localization.setCurrentActivity(ACTIVITY);
            // The first step is deserialized only after the project is loaded. The start block and
            // the play button are then turned off until EndState.
            scheme.DeserializeNextStep();

            GameObject start = GameObject.FindGameObjectWithTag("Start");
            start.GetComponent<BloccoStart>().enabled = false;            

            button_play = GetObject("ButtonPlay", "button_play");

            button_play.SetActive(false);

            return true;
        }
        #endregion

        #region GET OBJ AND SCENARIO
        /// <summary>
        /// Searches objects with the given tag. An exact name match is returned, but for "Param"
        /// only when its parent is lastBlockPlaced. Otherwise a child found by Transform.Find under
        /// that object is returned. An empty tag returns null, and every tagged object must have a
        /// parent.
        /// </summary>
        private GameObject GetObject(string tag, string name)
        {
            if (tag.Length == 0) return null;
            GameObject[] objs = GameObject.FindGameObjectsWithTag(tag);
            for (int i = 0; i < objs.Length; i++)
            {
                GameObject obj = objs[i];
                GameObject parent = obj.transform.parent.gameObject;
                if (obj.name == name)
                {
                    if (tag == "Param" && parent != lastBlockPlaced.gameObject)
                    {
                        Debug.Log("No matching parent");
                        continue;
                    }
                    return objs[i];
                }

                Transform t = objs[i].transform.Find(name);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        #endregion

        #region TUTORIAL END & RESTART
        /// <summary>
        /// Resets the saved bookmark and project. The play button is shown again, and it is
        /// highlighted and explained only if a tutorial was still valid; clearing tutorialValid
        /// afterwards means a second call shows the button without the prompt.
        /// </summary>
        void EndState()
        {
            Debug.Log("END TUTORIAL");

            savedNB = savedNL = 0;
            savedPrj = null;           

            if (button_play == null) button_play = GetObject("ButtonPlay", "button_play");

            button_play.SetActive(true);

            if(tutorialValid)
            {
                CreateHighlight(button_play.transform.GetChild(0).gameObject);

                button_play.AddComponent<TutorialListener>();
                TutorialTooltip.OpenTooltip(Localization.getTranslation("$435$Clicca PLAY per far partire il Robot!", '$'));
            }
            tutorialValid = false;
        }
        #endregion

        #region TOOLTIPS
        void TooltipClosed()
        {
            if (tooltipOpened)
            {
                tooltipOpened = false;
                EnableConditions(lastBlockPlaced, false);
            }
        }

        /// <summary>
        /// Reads the first child of the tooltip content. A name containing "controller" toggles
        /// only the block's conditions; any other name toggles both conditions and parameters.
        /// </summary>
        void EnableConditions(Block lastBlockPlaced, bool v)
        {
            Transform t = UITooltip.s_current._content.transform.GetChild(0);
            Debug.Log(t.name);
            GraphicBlock gb = lastBlockPlaced.GetComponent<GraphicBlock>();
            if (t.name.Contains("controller"))
            {
                Debug.Log("CONTROLLER TOOLTIP");
                gb.EnableConditions(v);
            }
            else
            {
                Debug.Log("PARAM TOOLTIP");
                gb.EnableConditions(v);
                gb.EnableParams(v);
            }
        }


        #endregion

        #region CALLBACKS
        /// <summary>
        /// Lets every placement through when disabled. Otherwise it checks, in order: no pending
        /// input, prefab name, sound id against the first serialized parameter, and grid position.
        /// The first failure deletes the block, closes the tooltip and returns false.
        /// </summary>
        bool CallbackBlockPlaced(Block b, Vector2 pos)
        {
            if (!enabled) return true;

            if(inputField > 0)
            {
                b.Delete();
                UITooltip.KillTooltip();
                return false;
            }

            SerializedBlock o = scheme.GetNextSerializedObject() as SerializedBlock;
            if (o == null || b.prefabName != o.prefabName)
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$413$Inserisci il Blocco evidenziato dal Tutorial", ClosePopupCallback);
                Sounds.PlayClip("Alert", false);
                b.Delete();
                UITooltip.KillTooltip();
                return false;
            }

            GBSoundBlock gbSndb = b.GetComponent<GBSoundBlock>();
            if(gbSndb != null)
            {
                if(gbSndb._id_block != (int) o.parameters[0])
                {
                    SystemPopup.OpenSimplePopUp("$412$ERRORE", "$413$Inserisci il Blocco evidenziato dal Tutorial", ClosePopupCallback);
                    Sounds.PlayClip("Alert", false);
                    b.Delete();
                    UITooltip.KillTooltip();
                    return false;
                }
            }

            if (o.position != pos)
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$414$Inserisci il Blocco nella cella evidenziata dal Tutorial.", ClosePopupCallback);
                Sounds.PlayClip("Alert", false);
                b.Delete();
                UITooltip.KillTooltip();
                return false;
            }

            // A correct placement replaces the ghost, and the block is disabled so it stays locked
            // until EnableObject turns it on.
            Destroy(lastGhost);
            b.enabled = false;

            if (!forceEnd)
            {
                DisableHighlight();
                if (lastHand != null) Destroy(lastHand.transform.parent.gameObject);
                // The step is marked done before lastBlockPlaced is set and NextStep runs, so the
                // next step reads the following serialized object and can find Params under this
                // block.
                scheme.StepDone(o);
                
                lastBlockPlaced = b;
                NextStep();
            }
            return true;
        }

        /// <summary>
        /// Refuses links while a tooltip is open or input is pending, and when the next serialized
        /// object is not a link.
        /// </summary>
        bool CallbackLinkCreating(LinkSlot IN, LinkSlot OUT)
        {
            if (!enabled) return true;
            if (UITooltip.IsOpen()) return false;
            if (inputField > 0) return false;

            SerializedLink o = scheme.GetNextSerializedObject() as SerializedLink;


            if (o == null)
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$415$Non puoi collegare i nodi in questo momento.", ClosePopupCallback);
                Sounds.PlayClip("Alert", false);
                return false;
            }


            LinkSlot[] slots = scheme.GetDeserializeLinkSlots(o);

            // Direction is ignored: the link passes when both expected slots are among {IN, OUT}.
            // Expected (A, B) accepts IN = B, OUT = A.
            if ((slots[0] != IN && slots[0] != OUT) || (slots[1] != IN && slots[1] != OUT))
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$416$Collegamento errato. \nUnisci i nodi illuminati in verde", ClosePopupCallback);
                Sounds.PlayClip("Alert", false);
                return false;
            }

            if (!forceEnd)
            {
                DisableHighlight();
                scheme.StepDone(o);
                // The slots are cleared before NextStep, which may fill them again for a following
                // link.
                start = end = null;
                NextStep();
            }
            // Pinging stops on every accepted link, even after a forced end.
            linkSelected = false;

            return true;
        }

        #endregion

        #region SELECT AND GHOST FUNCTIONS
        void SelectCurrentLinkSlots(float t)
        {
            start.UpdatePing(t);
            end.UpdatePing(t);
        }

        /// <summary>
        /// Builds the preview from the serialized block: 0.4 scale, centred on the target cell,
        /// buttons hidden, non-graphic components stripped, and RawImages set to 40% alpha.
        /// </summary>
        void CreateGhostOnGrid(SerializedBlock o)
        {
            lastGhost = scheme.InstantiateBlock(o);
            lastGhost.transform.localScale = new Vector3(0.4f, 0.4f, 1);
            Vector2 v = BlockGrid.instance.CellCenterPosition((int)o.position.x, (int)o.position.y);
            lastGhost.transform.localPosition = v;

            Button[] btns = lastGhost.GetComponentsInChildren<Button>();
            foreach (Button btn in btns) btn.gameObject.SetActive(false);

            RemoveAllNoGraphicComponent(lastGhost);

            RawImage[] rimgs = lastGhost.GetComponentsInChildren<RawImage>();
            foreach (RawImage img in rimgs)
            {
                Color c = img.color;
                c.a = 0.4f;
                img.color = c;
            }
        }

        /// <summary>
        /// Walks the hierarchy and destroys every component except RectTransform, image types and
        /// CanvasRenderer. Unity destroys them at the end of the frame, so the loop over children
        /// still sees the full hierarchy.
        /// </summary>
        void RemoveAllNoGraphicComponent(GameObject go)
        {
            Component[] comps = go.GetComponents(typeof(Component));
            foreach (Component c in comps)
            {
                if (c is RectTransform || c is Image || c is RawImage || c is MaskedImage || c is MaskedRawImage || c is CanvasRenderer) continue;
                Destroy(c);
            }
            foreach (Transform child in go.transform)
            {
                RemoveAllNoGraphicComponent(child.gameObject);
            }
        }
        #endregion

        #region HAND FUNCTIONS
        /// <summary>
        /// Uses two objects: the outer one is moved by Update and scaled 1.2, and the inner one is
        /// rotated 45° and holds the Image that does not block raycasts. It is placed beside the
        /// tab manager, and its sibling index comes from this transform's child count.
        /// </summary>
        private void CreateDragHand(Transform from, Transform to)
        {
            GameObject foldHand = new GameObject("HAND");
            GameObject goHand = new GameObject("HAND");
            foldHand.transform.SetParent(GUI_TabManager.s_current.transform.parent);
            goHand.transform.SetParent(foldHand.transform);
            foldHand.transform.SetSiblingIndex(transform.childCount - 1);
            foldHand.transform.position = from.position;
            foldHand.transform.localScale = Vector3.one * 1.2f;
            goHand.transform.localScale = Vector3.one;
            handFrom = from;
            handTo = to;
            lastHand = goHand.AddComponent<Image>();
            lastHand.sprite = Resources.Load<Sprite>("Hand");
            lastHand.raycastTarget = false;
            goHand.transform.localRotation = Quaternion.AngleAxis(45, Vector3.forward);
            SetHandTimer();
        }

        /// <summary>
        /// The hand is shown only if at least one world corner of handFrom lies inside the (0, 0,
        /// width, height) screen rectangle and handFrom is active in the hierarchy.
        /// </summary>
        private void HandVisibility()
        {
            lastHand.enabled = false;

            Rect r = new Rect(0, 0, Screen.width, Screen.height);
            Vector3[] corners = new Vector3[4];
            handFrom.GetComponent<RectTransform>().GetWorldCorners(corners);
            foreach (Vector3 c in corners)
            {
                if (r.Contains(c))
                {
                    lastHand.enabled = true;
                    break;
                }
            }
            lastHand.enabled = lastHand.enabled && handFrom.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Sweep length is the distance divided by 1000, clamped to 0.5–1.5 s: 600 units gives 0.6
        /// s, 200 gives 0.5 s, 2000 gives 1.5 s.
        /// </summary>
        private void SetHandTimer()
        {
            float time = Mathf.Clamp((handFrom.position - handTo.position).magnitude / 1000, 0.5f, 1.5f);
            handTimer.Start(time);
            HandVisibility();
        }
        #endregion
    }
}
