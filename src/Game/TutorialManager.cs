/*
 * Runs a scripted tutorial for the activity named in the static ACTIVITY. It loads a project from
 * a .lab file and a JSON command script from a .tut file, then walks the script's steps, each an
 * array of commands. Each command shows a popup, glow, ghost block, dragging hand, link ping,
 * tooltip or expected value, then waits for the matching user action. Static entry points pass UI
 * events to the single instance, which checks them against scheme's next expected serialized
 * object. Accepted actions advance through NextCommand, which calls ResetPreCommand and then
 * ApplyCommand, and ApplyCommand falls through to NextStep when a step runs out. The component's
 * own enabled flag doubles as the "tutorial running" state, while tutorialValid records that a
 * tutorial was ever loaded.
 */
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TORDAZA;

namespace Game
{
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Names both tutorial files under StreamingAssets/Tutorial; NeedToChangeInIRLineFollowing
        /// and the "input" command also compare against it.
        /// </summary>
        public static string ACTIVITY;
        /// <summary>
        /// Set in Awake; every static accessor below dereferences it, so they need a live
        /// TutorialManager in the scene.
        /// </summary>
        private static TutorialManager instance;

        [Space(5)]
        public Material glow;
        /// <summary>
        /// White at 230/255 ≈ 0.90 alpha; exposed through GlowColor and written into the cloned
        /// glow material in Start.
        /// </summary>
        private Color glowColor = new Color(1.0f, 1.0f, 1.0f, 230.0f / 255.0f);
        public AnimationCurve curve;
        /// <summary>
        /// Source of the next expected block or link; assigned in Start before StartTutorial runs,
        /// which relies on it.
        /// </summary>
        private SchemeSerializer scheme;

        /// <summary>
        /// Effects of the current command; ResetEffects destroys each one before the next command
        /// is applied.
        /// </summary>
        private GameObject lastGlow;
        private GameObject lastGhost;
        private Image lastHand;
        private Transform handFrom;
        private Transform handTo;
        private Timer handTimer = new Timer();
        /// <summary>
        /// While true, Update drives the ping animation on the two expected link slots.
        /// </summary>
        private bool linkSelected;
        private Timer linkTimer = new Timer();
        /// <summary>
        /// Lets a closing system popup advance the script; only popup commands set it, so error
        /// popups that share CallbackPopup do not advance.
        /// </summary>
        private bool popUpTutorial = false;
        /// <summary>
        /// Set by a "click" command whose target tag is "Tooltip", so that closing the tooltip
        /// advances the script.
        /// </summary>
        private bool tooltipOpened = false;
        /// <summary>
        /// Stays true after the tutorial ends, which is how isActivityEnded tells "finished" apart
        /// from "never loaded".
        /// </summary>
        private bool tutorialValid = false;
        /// <summary>
        /// -1 means no value is expected; otherwise it holds the number the user must enter, e.g. 3
        /// blocks placements and links until ValueInserted(3) arrives.
        /// </summary>
        private float inputField = -1.0f;
        /// <summary>
        /// Set by SkipTutorial so block and link callbacks stop recording steps and advancing
        /// commands while the skip coroutine replays the rest.
        /// </summary>
        private bool forceEnd = false;

        private GameObject button_play;

        /// <summary>
        /// steps is the whole script, step is the current step's "tutorials" array; both indices
        /// start at -1 and are pre-incremented before use.
        /// </summary>
        private JSONArray steps;
        private JSONArray step;
        private int currentStep;
        private JSONNode command;
        private int currentCommand;

        /// <summary>
        /// Awake runs before any Start, so the static accessors work as soon as other components
        /// start.
        /// </summary>
        private void Awake()
        {
            instance = this;
            button_play = GetObject("ButtonPlay", "button_play");
        }

        // Use this for initialization
        void Start()
        {
            // Starts disabled, so if loading fails Update never runs and isActive stays false.
            enabled = false;
            scheme = FindObjectOfType<SchemeSerializer>();
            // Cloned so that SetColor and any later changes do not alter the shared material
            // asset.
            glow = new Material(glow);
            glow.SetColor("_Color", glowColor);
            if (StartTutorial())
            {
                // Objects tagged NoTutorial are hidden for the whole session once a tutorial is
                // loaded.
                GameObject[] noTutorialObjects = GameObject.FindGameObjectsWithTag("NoTutorial");
                foreach (var go in noTutorialObjects)
                    go.SetActive(false);
                enabled = tutorialValid = true;
                SystemPopup.ShowButtonForTutorial(true);
            }
        }

        /// <summary>
        /// Clears the activity so a later instance does not reuse it unless it is set again.
        /// </summary>
        void OnDestroy()
        {
            // ripulisco per sicurezza
            ACTIVITY = string.Empty;
        }

        // Update is called once per frame
        void Update()
        {
            // Hand animation: moves the hand root from the source to the ghost and fades it at
            // both ends of each loop.
            if (lastHand != null)
            {
                // When the timer reports completion the loop restarts with a freshly computed
                // duration and visibility.
                if (handTimer.Update())
                    SetHandTimer();

                // Speeds the move by 1.2 so the hand arrives before the fade ends, e.g. progress
                // 0.5 gives 0.6 and anything from 0.8333 up gives 1.
                var prog = Mathf.Clamp01(handTimer.progress * 1.20f);

                var rt = handFrom.GetComponent<RectTransform>();
                // Offset from the source rect's centre to its pivot, scaled by this object's
                // scale; e.g. pivot (0,1) with size 100x40 gives (-50,20), so subtracting it
                // starts the hand at the centre.
                var totalOffset = new Vector3((rt.pivot.x - 0.5f) * rt.sizeDelta.x, (rt.pivot.y - 0.5f) * rt.sizeDelta.y, 0.0f);
                totalOffset.x *= transform.localScale.x;
                totalOffset.y *= transform.localScale.y;
                lastHand.transform.parent.position = Vector3.Lerp(handFrom.position - totalOffset, handTo.position, prog);

                Color c = lastHand.color;
                // Fades in over the first fifth and out over the last, e.g. progress 0.1 gives
                // alpha 0.5, 0.5 gives 1 and 0.9 gives 0.5.
                c.a = (handTimer.progress < 0.2f ? Mathf.Lerp(0.0f, 1.0f, handTimer.progress * 5.0f) : (handTimer.progress > 0.8f ? Mathf.Lerp(1.0f, 0.0f, (handTimer.progress - 0.8f) * 5.0f) : 1.0f));
                lastHand.color = c;
            }

            // The ping timer loops with the same duration and its progress drives both expected
            // slots every frame.
            if (linkSelected)
            {
                if (linkTimer.Update())
                    linkTimer.Start(linkTimer.duration);
                SelectCurrentLinkSlots(linkTimer.progress);
            }
        }

        // invocato dalla IR line follower in block_gui.cs
        // se è valida un'ACTIVITY (tutorial) non deve entrare in else di IR_linefollowing
        // true: non entra in IR_linefollower
        // false: entra IR_linefollower
        public static bool NeedToChangeInIRLineFollowing(IRLogicLongRange ir)
        {
            // Only activities 5 and 6, and only while the tutorial is running, give true; the ir
            // argument is not read.
            if (!isActive) return false;
            if (ACTIVITY == "activity_6")
            {
                return true;
            }
            if (ACTIVITY == "activity_5")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives false for every input; the argument is not read.
        /// </summary>
        public static bool IRLineFollowingUseBaseVersion(IRLogicShortRange ir)
        {
            return false;
        }

        /// <summary>
        /// isActivity: a tutorial loaded; isActive: it is running; both need the instance.
        /// </summary>
        public static bool isActivity { get { return instance.tutorialValid; } }

        public static bool isActive { get { return instance.enabled; } }

        /// <summary>
        /// True while running or when no tutorial loaded, so dragging is blocked only after a
        /// loaded tutorial has ended.
        /// </summary>
        public static bool isEnableDrag { get { return instance.enabled || !instance.tutorialValid; } }

        public static bool isActivityEnded { get { return !instance.enabled && instance.tutorialValid; } }

        public static Color GlowColor { get { return instance.glowColor; } }

        public static AnimationCurve GlowCurve { get { return instance.curve; } }

        /// <summary>
        /// Static forwarders from other components to the instance's private handlers.
        /// </summary>
        public static void OnPointerUp(MonoBehaviour m)
        {
            instance.CallbackOnPointerUp(m);
        }

        public static void OnValueInserted(float v)
        {
            instance.ValueInserted(v);
        }

        public static void OnTooltipClosed()
        {
            instance.TooltipClosed();
        }

        public static bool BlockPlaced(Block b, Vector2 pos)
        {
            return instance.CallbackBlockPlaced(b, pos);
        }

        public static bool LinkCreating(LinkSlot IN, LinkSlot OUT)
        {
            return instance.CallbackLinkCreating(IN, OUT);
        }

        public static void LinkCanceled()
        {
            instance.CallbackLinkCanceled();
        }

        /// <summary>
        /// Recursively looks for key in the node or in any nested "command" array, e.g.
        /// {"command":[{"popup":"x"}]} with key "popup" gives true.
        /// </summary>
        private bool IsKeyActive(JSONNode node, string key)
        {
            if (node[key] != null) return true;
            if (node["command"] != null)
            {
                var a = node["command"].AsArray;
                for (int i = 0; i < a.Count; i++)
                {
                    if (IsKeyActive(a[i], key)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Receives pointer-up from a component added by a "click" command or EndState; destroying
        /// it makes each notifier fire once.
        /// </summary>
        private void CallbackOnPointerUp(MonoBehaviour m)
        {
            // distruggo la coponente cosicchè l'interactable non possa piu mandarmi la callback
            Destroy(m);

            // se e finito il tutorial e il robot è connesso resetto
            if (isActivityEnded)
            {
                // After the tutorial has ended, a pointer-up only resets effects when the robot
                // connection is ready; otherwise nothing happens.
                if (RobotControllerBLE.isConnectionReady())
                    ResetPreCommand();
            }
            // procedo col prossimo comando
            else
            {
                NextCommand();
            }
        }

        // callback invocata al inserimento di blocco
        private bool CallbackBlockPlaced(Block b, Vector2 pos)
        {
            // With no tutorial loaded every placement is accepted unchanged.
            if (!tutorialValid) return true;
            // While a value is expected any placement is refused and the block removed, with no
            // error popup.
            if (inputField > 0.0f)
            {
                b.Delete();
                UITooltip.KillTooltip();
                return false;
            }

            // Recupero il prossimo step
            var serializedB = scheme.GetNextSerializedObject() as SerializedBlock;

            // se non ho ottenuto nulla boh non so come ho fatto lol quindi esco
            if (serializedB == null || b.prefabName != serializedB.prefabName)
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$413$Inserisci il Blocco evidenziato dal Tutorial", CallbackPopup);
                Sounds.PlayClip("Alert", false);
                b.Delete();
                UITooltip.KillTooltip();
                return false;
            }
            GBSoundBlock sb = b.GetComponent<GBSoundBlock>();
            if (sb != null)
            {
                if (sb._id_block != (int)serializedB.parameters[0])
                {
                    SystemPopup.OpenSimplePopUp("$412$ERRORE", "$413$Inserisci il Blocco evidenziato dal Tutorial", CallbackPopup);
                    Sounds.PlayClip("Alert", false);
                    b.Delete();
                    UITooltip.KillTooltip();
                    return false;
                }
            }
            // se non e nella stessa cella esco
            if ((Vector2)serializedB.position != pos)
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$414$Inserisci il Blocco nella cella evidenziata dal Tutorial.", CallbackPopup);
                Sounds.PlayClip("Alert", false);
                b.Delete();
                UITooltip.KillTooltip();
                return false;
            }

            // se tutte le patch superate distruggo il ghost e faccio la simulazione di un blocco creato per parsare i parametri
            Destroy(lastGhost);
            b.enabled = false;
            // During a skip the coroutine replays steps itself, so the placement is not recorded
            // here.
            if (!forceEnd)
            {
                scheme.StepDone(serializedB);
                // skippo al prossimo comando
                NextCommand();
            }

            return true;
        }

        private bool CallbackLinkCreating(LinkSlot IN, LinkSlot OUT)
        {
            if (!tutorialValid) return true;

            // Links are refused while a tooltip is open or a value is expected, without a popup.
            if (UITooltip.IsOpen()) return false;

            if (inputField > 0.0f) return false;

            // Recupero il prossimo step
            var serializedL = scheme.GetNextSerializedObject() as SerializedLink;

            // se non ho ottenuto nulla  allora non posso creare il collegamento
            if (serializedL == null)
            {
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$415$Non puoi collegare i nodi in questo momento.", CallbackPopup);
                Sounds.PlayClip("Alert", false);
                CallbackLinkCanceled();
                return false;
            }

            // verifico se i nodi selezionati matchano con quelli dell'oggetto appena deserializzato
            var currLinkTuple = scheme.GetDeserializeLinkSlots(serializedL);
            // Direction does not matter: with expected slots (A,B), dragging B to A passes, while
            // A to C fails because B matches neither end.
            if ((currLinkTuple[0] != IN && currLinkTuple[0] != OUT) || (currLinkTuple[1] != IN && currLinkTuple[1] != OUT))
            {
                // se il collegamento non è valido esco
                SystemPopup.OpenSimplePopUp("$412$ERRORE", "$416$Collegamento errato. \nUnisci i nodi illuminati in verde", CallbackPopup);
                Sounds.PlayClip("Alert", false);
                CallbackLinkCanceled();
                return false;
            }

            // se tutte le patch superate 
            if (!forceEnd)
            {
                scheme.StepDone(serializedL);
                // skippo al prossimo comando
                NextCommand();
            }

            return true;
        }

        /// <summary>
        /// Called after every rejected link; it has no body.
        /// </summary>
        private void CallbackLinkCanceled()
        {
        }

        /// <summary>
        /// Tooltips closed while no tooltip-click command is active do not advance.
        /// </summary>
        private void TooltipClosed()
        {
            if (tooltipOpened)
                NextCommand();
        }

        /// <summary>
        /// Needs an exact float match; wrong values are ignored silently and the command keeps
        /// waiting.
        /// </summary>
        private void ValueInserted(float v)
        {
            // se sto aspettando di inserire qualcosa
            if (inputField < 0)
                return;

            // verifico se ho inserito il valore corretto
            if (v == inputField)
                NextCommand();
        }

        /// <summary>
        /// Removes the link keyed by IN, rebuilds grid and link visuals, then marks both slots
        /// unlinked.
        /// </summary>
        private void DeleteLink(LinkSlot IN, LinkSlot OUT)
        {
            LinkManager.activeLinks.Remove(IN);
            BlockGrid.instance.UpdateGrid();
            LinkManager.RecreateLinks();
            IN.Linked(false);
            OUT.Linked(false);
        }

        // overload della callback dei popup di sistema quando c'e un errore
        public static void CallbackPopup(RESPONSE_POPUP rp)
        {
            if (instance.popUpTutorial)
                instance.NextCommand();
        }

        public static void sSkipTutorial(Button b)
        {
            instance.SkipTutorial(b);
        }

        /// <summary>
        /// forceEnd is set before effects are cleared so no callback advances the script during the
        /// skip.
        /// </summary>
        public void SkipTutorial(Button b)
        {
            instance.forceEnd = true;
            instance.ResetPreCommand();
            StartCoroutine(SkipTutorialCoroutine(b));
        }
        IEnumerator SkipTutorialCoroutine(Button b)
        {
            // Replays one remaining serialized step per frame end until none is left, then ends,
            // hides the skip button and locks the tutorial blocks.
            while (instance.scheme.GetNextSerializedObject() != null)
            {
                yield return new WaitForEndOfFrame();
                instance.scheme.DeserializeNextStep();
            }
            EndState();
            b.gameObject.SetActive(false);
            DisableAll();
        }

        /// <summary>
        /// For every object still tagged Tutorial, disables its Block, the Buttons and InputFields
        /// on its direct children, and any Block on its parent.
        /// </summary>
        private void DisableAll()
        {
            // disabilito tutte i blocchi in tutorial
            var tags = GameObject.FindGameObjectsWithTag("Tutorial");
            foreach (var go in tags)
            {
                Block b = go.GetComponent<Block>();
                b.enabled = false;
                foreach (Transform t in go.transform)
                {
                    Button but = t.GetComponent<Button>();
                    if (but != null)
                        but.enabled = false;

                    InputField inp = t.GetComponent<InputField>();
                    if (inp != null)
                        inp.enabled = false;
                }
                var parent = go.transform.parent;
                b = parent.GetComponent<Block>();
                if (b != null)
                    b.enabled = false;
            }
        }

        // Stato finale
        private void EndState()
        {
            Debug.Log("END TUTORIAL");
            enabled = false;
            CreateGlow(this.button_play.transform.GetChild(0).gameObject);
            this.button_play.AddComponent<TutorialNotifier>();
            TutorialTooltip.OpenTooltip(Localization.getTranslation("$435$Clicca PLAY per far partire il Robot!"));
        }

        /// <container name="tut">
        /// Inizializza il tutorial tramite l'activity passata: faccio la get sull'activity del file.lab corrispondente e se la trovo faccio partire il tutorial
        /// </container>
        public bool StartTutorial()
        {
            if (!SchemeSerializer.DeserializePrjFromDisk(Application.streamingAssetsPath + "/Tutorial/" + ACTIVITY + ".lab", false))
            {
                Debug.Log("SAVEGAME TUTORIAL INESISTENTE");
                return false;
            }

            var json = SchemeSerializer.LoadTutorial(Application.streamingAssetsPath + "/Tutorial/" + ACTIVITY + ".tut");
            if (json == null)
            {
                Debug.Log("TUTORIAL INESISTENTE");
                return false;
            }
            Localization.setCurrentActivity(ACTIVITY);
            // After the project and script load, the grid is cleared and scheme is asked once for
            // its next step before the first tutorial step starts.
            BlockGrid.instance.ClearAll();
            scheme.DeserializeNextStep();

            FindObjectOfType<BloccoStart>().enabled = false; // forzatura

            steps = json["steps"].AsArray;
            // -1 so NextStep's pre-increment starts at step 0.
            currentStep = -1;
            NextStep();

            return true;
        }

        /// <summary>
        /// Clears the previous command's effects and waiting flags and re-enables click-everywhere
        /// on tooltips that "disableTooltip" turned off.
        /// </summary>
        private void ResetPreCommand()
        {
            ResetEffects();
            popUpTutorial = false;
            UITooltip.EnabledClickEverywhere(true);
            inputField = -1.0f;
            tooltipOpened = false;
        }

        private void NextCommand()
        {
            ResetPreCommand();
            StartCoroutine(ApplyCommand());
        }
        IEnumerator ApplyCommand()
        {
            // Waiting until frame end lets the event that triggered the advance finish before the
            // next command changes the UI.
            yield return new WaitForEndOfFrame();

            // Pre-increment from -1 reads command 0 first; a null command means the step is
            // finished.
            command = step[++currentCommand];
            if (command == null)
            {
                NextStep(); // attivo lo step successivo
            }
            else if (command["command"] != null)
            {
                var a = command["command"].AsArray;
                for (int i = 0; i < a.Count; i++)
                {
                    ActivateCommand(a[i], a.Count == 1);
                }
            }
            else
            {
                ActivateCommand(command);
            }
        }

        /// <summary>
        /// Only the first key found in the order listed below is acted on; popup, click, block and
        /// link wait for the user, the rest act at once.
        /// </summary>
        private void ActivateCommand(JSONNode node, bool solo = true)
        {
            if (node["popup"] != null)
            {
                popUpTutorial = true;

                var vect = node["popup"].AsArray;
                if (vect != null)
                {
                    // A two-element array is [image, text key]; a longer one is [tag, name, text
                    // key] naming a scene object that is cloned, stripped to graphics and centred
                    // in the popup.
                    if (vect.Count == 2)
                    {
                        SystemPopup.OpenImagePopUp("$004$TUTORIAL", Localization.getTutorialString(vect[1]), vect[0], CallbackPopup);
                    }
                    else
                    {
                        var root = GetObject(vect[0], vect[1]);
                        GameObject go = Instantiate(root);
                        RemoveAllNoGraphicComponent(go);
                        var rect = go.GetComponent<RectTransform>();
                        rect.anchorMin = Vector2.one * 0.5f;
                        rect.anchorMax = Vector2.one * 0.5f;
                        rect.pivot = Vector2.one * 0.5f;
                        rect.localPosition = Vector3.zero;
                        SystemPopup.OpenImagePopUp("$004$TUTORIAL", Localization.getTutorialString(vect[2]), go, CallbackPopup);
                    }
                }
                else
                {
                    SystemPopup.OpenSimplePopUp("$004$TUTORIAL", Localization.getTutorialString(node["popup"]), CallbackPopup);
                }
            }
            else if (node["highlight"] != null)
            {
                var vect = node["highlight"].AsArray;
                CreateGlow(GetObject(vect[0], vect[1]));
            }
            else if (node["glowColor"] != null)
            {
                // Does nothing visible here and only advances when it stands alone.
                if (solo) NextCommand();
            }
            else if (node["input"] != null)
            {
                inputField = node["input"].AsFloat;
                // Except when the value is 3 or the activity is activity_1, the input field
                // select_counter_loop under a Tutorial tag gets focus.
                if (inputField != 3.0f && ACTIVITY != "activity_1")
                {
                    var go = GetObject("Tutorial", "select_counter_loop");
                    if (go != null)
                    {
                        var inp = go.GetComponent<InputField>();
                        if (inp != null)
                        {
                            inp.ActivateInputField();
                            inp.Select();
                        }
                    }
                }
            }
            else if (node["click"] != null)
            {
                var vect = node["click"].AsArray;
                var go = GetObject(vect[0], vect[1]);
                // Non-tooltip targets get a one-shot notifier; tooltip targets instead advance
                // when the tooltip closes.
                if (vect[0].Value != "Tooltip")
                {
                    go.AddComponent<TutorialNotifier>();
                }
                else
                {
                    tooltipOpened = true;
                }

                // blocco bottoni
                var but = go.GetComponent<Button>();
                if (but != null)
                    but.enabled = true;

                if (vect.Count > 2)
                {
                    // Extra entries containing "disable" turn off every sibling Button except the
                    // target; "disableTooltip" also stops tooltips closing on any click.
                    for (int i = 2; i < vect.Count; i++)
                    {
                        if (vect[i].Value.Contains("disable")) // disableTooltip disableOther
                        {
                            foreach (Transform t in go.transform.parent)
                            {
                                but = t.GetComponent<Button>();
                                if (but != null && t != go.transform)
                                    but.enabled = t == go.transform;
                            }
                            if (vect[i].Value == "disableTooltip")
                            {
                                UITooltip.EnabledClickEverywhere(false);
                            }
                        }
                    }
                }
            }
            else if (node["tooltip"] != null)
            {
                TutorialTooltip.OpenTooltip(Localization.getTutorialString(node["tooltip"]));
            }
            else if (node["block"] != null)
            {
                // Shows a faded ghost at the expected cell, a hand moving from the source object
                // to it, a glow on the source and an optional tooltip from vect[2].
                var vect = node["block"].AsArray;
                var serializedB = scheme.GetNextSerializedObject() as SerializedBlock;
                CreateGhostOnGrid(serializedB);
                var go = GetObject(vect[0], vect[1]);
                CreateDragHand(go.transform, lastGhost.transform);
                CreateGlow(go);
                TutorialTooltip.OpenTooltip((vect[2].Value ?? string.Empty) == string.Empty ? string.Empty : Localization.getTutorialString(vect[2]));
            }
            else if (node["link"] != null)
            {
                // Starts pinging both expected slots; a text of a single space is treated as empty
                // and opens an empty tooltip.
                linkSelected = true;
                linkTimer.Start(0.8f);
                // animo la selezione dello slot da collegare
                var serializedL = scheme.GetNextSerializedObject() as SerializedLink;
                var links = scheme.GetDeserializeLinkSlots(serializedL);
                links[0].StartPing();
                links[1].StartPing();
                var str = (string)node["link"] ?? string.Empty;
                str = (str == " " ? string.Empty : str);
                TutorialTooltip.OpenTooltip(str == string.Empty ? string.Empty : Localization.getTutorialString(str));
            }
            else if (node["disable"] != null)
            {
                DisableByNode(node["disable"], 3);
                if (solo) NextCommand();
            }
            else if (node["disableButtons"] != null)
            {
                DisableByNode(node["disableButtons"], 1);
                if (solo) NextCommand();
            }
            else if (node["disableInput"] != null)
            {
                DisableByNode(node["disableInput"], 2);
                if (solo) NextCommand();
            }
            else if (node["removeTag"] != null)
            {
                // Takes either [tag, name] or a bare tag, which with an empty name applies to
                // every object carrying it.
                string tag = string.Empty;
                string name = string.Empty;
                var vect = node["removeTag"].AsArray;
                if (vect != null)
                {
                    tag = vect[0];
                    name = vect[1];
                }
                else
                {
                    tag = node["removeTag"];
                }
                RemoveTag(tag, name);
                if (solo) NextCommand();
            }
        }

        private void DisableByNode(JSONNode node, int what)  // 1 = disableButtons, 2 = disableInput, 3 = disableBoth
        {
            string tag = string.Empty;
            string name = string.Empty;
            var vect = node.AsArray;
            if (vect != null)
            {
                tag = vect[0];
                name = vect[1];
            }
            else
            {
                tag = node.Value;
            }
            Disable(tag, name, what);
        }

        /// <summary>
        /// what is tested as bit flags, e.g. 3 has both bits so Buttons and InputFields are
        /// disabled; only direct children of matching objects are touched.
        /// </summary>
        private void Disable(string tag, string name = "", int what = 3)
        {
            var objects = GameObject.FindGameObjectsWithTag(tag);
            foreach (var o in objects)
            {
                if (name.Length == 0 || o.name == name)
                    foreach (Transform t in o.transform)
                    {
                        Button b = t.GetComponent<Button>();
                        if (b != null && (what & 1) != 0)
                            b.enabled = false;
                        InputField i = t.GetComponent<InputField>();
                        if (i != null && (what & 2) != 0)
                            i.enabled = false;
                    }
            }
        }

        /// <summary>
        /// An empty name untags every object with the tag; otherwise only objects with that exact
        /// name.
        /// </summary>
        private void RemoveTag(string tag, string name = "")
        {
            var objects = GameObject.FindGameObjectsWithTag(tag);
            foreach (var o in objects)
            {
                if (name.Length == 0 || o.name == name)
                    o.tag = "Untagged";
            }
        }

        /// <summary>
        /// Untagging "Tutorial" at each step start means objects keep that tag for one step only.
        /// </summary>
        private void NextStep()
        {
            RemoveTag("Tutorial");
            var node = steps[++currentStep];
            step = node["tutorials"].AsArray;
            // The script ends when the index reaches the step count or a step has an empty
            // "tutorials" array, which lets a script stop early.
            if (currentStep == steps.Count || step.Count == 0)
            {
                EndState();
                return;
            }
            currentCommand = -1;
            NextCommand();
        }

        #region Graphics_Helpers

        /// <summary>
        /// Destroys the hand's root rather than only its Image, stops the ping loop and closes the
        /// tutorial tooltip.
        /// </summary>
        private void ResetEffects()
        {
            if (lastGlow != null)
                Destroy(lastGlow);
            if (lastGhost != null)
                Destroy(lastGhost);
            if (lastHand != null)
                Destroy(lastHand.transform.parent.gameObject);
            linkSelected = false;
            TutorialTooltip.CloseTooltip();
        }

        /// <summary>
        /// Returns the first object with the tag whose own name matches, else one whose child
        /// Transform.Find locates by name; null if none.
        /// </summary>
        private GameObject GetObject(string tag, string name)
        {
            var objects = GameObject.FindGameObjectsWithTag(tag);
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].name == name)
                    return objects[i];
                var a = objects[i].transform.Find(name);
                if (a != null)
                    return a.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Recursively keeps only RectTransform, Image, RawImage, MaskedImage, MaskedRawImage and
        /// CanvasRenderer, so popup clones and ghosts are visible but do not react; Destroy takes
        /// effect at frame end.
        /// </summary>
        private void RemoveAllNoGraphicComponent(GameObject go)
        {
            var comp = go.GetComponents(typeof(Component));
            foreach (var c in comp)
            {
                if (!(c is RectTransform
                        || c is Image
                        || c is RawImage
                        || c is MaskedImage
                        || c is MaskedRawImage
                        || c is CanvasRenderer))
                    Destroy(c);
            }
            foreach (Transform t in go.transform)
            {
                RemoveAllNoGraphicComponent(t.gameObject);
            }
        }

        // dove terminerà l'highlighting, target deve contere il componente RectTransform
        private void CreateGlow(GameObject target)
        {
            lastGlow = new GameObject("GLOW");
            if (CopyComponent<Image>(target, lastGlow, glow) == null)
                if (CopyComponent<RawImage>(target, lastGlow, glow) == null)
                {
                    Destroy(lastGlow);
                    Debug.LogError("Nessuna immagine disponibile");
                    return;
                }

            var old = target.GetComponent<RectTransform>();
            var n = lastGlow.GetComponent<RectTransform>();

            // copio tutti i parametri anchor che potrebbero essere utili
            n.parent = old.parent;
            n.pivot = old.pivot;
            n.anchorMin = old.anchorMin;
            n.anchorMax = old.anchorMax;

            // calcolo il fattore di scaling del glow rispetto alla dimensione del target
            var addFactor = (old.rect.size.x * 0.15f + old.rect.size.y * 0.15f) * 0.5f;
            if (addFactor < 20.0f) addFactor = 20.0f;

            // calcolo i parametri della trasformazione applicando il factor di scaling
            n.localScale = old.localScale;
            n.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, old.rect.size.x + addFactor);
            n.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, old.rect.size.y + addFactor);
            // Pivot (0,0) with factor 20 gives (-10,-10), so the larger glow extends equally
            // around the target.
            var pivotPos = new Vector2(old.pivot.x - 0.5f, old.pivot.y - 0.5f) * addFactor; // trovo l'offset in base al pivot
            n.anchoredPosition = old.anchoredPosition + pivotPos;
            // Taking the target's sibling index pushes the target after the glow, so the target
            // draws on top of it.
            n.SetSiblingIndex(old.GetSiblingIndex());

            var tg = lastGlow.AddComponent<TutorialGlow>();
            tg.sizeGlow = n.rect.size;
            tg.positionGlow = n.anchoredPosition;
            tg.timerGlow.Start(0.9f);
        }
        // Copia il componente da un gameObject (la sorgente) a uno nuovo (dest)
        private T CopyComponent<T>(GameObject from, GameObject to, Material material = null) where T : Component
        {
            T src = from.GetComponent<T>();
            if (src == null) return null;

            // The added component uses the source's runtime type, which may be a subtype of T.
            System.Type type = src.GetType();
            T dst = to.GetComponent(type) as T;
            if (!dst) dst = to.AddComponent(type) as T;

            var sourceFields = type.GetFields();
            foreach (var field in sourceFields)
            {
                if (field.IsStatic) continue;
                field.SetValue(dst, field.GetValue(src));
            }

            var sourceProperties = type.GetProperties();
            foreach (var prop in sourceProperties)
            {
                if (!prop.CanWrite || !prop.CanWrite || prop.Name == "name") continue;
                if (material != null && prop.Name == "material")
                    prop.SetValue(dst, material, null);
                else
                    prop.SetValue(dst, prop.GetValue(src, null), null);
            }
            return dst;
        }

        /// <summary>
        /// The expected block is instantiated at scale 0.4 in its cell centre, with its buttons
        /// hidden, non-graphic components stripped and RawImages at 0.4 alpha.
        /// </summary>
        private void CreateGhostOnGrid(SerializedBlock o)
        {
            lastGhost = scheme.InstantiateBlock(o);

            lastGhost.transform.localScale = new Vector3(0.4f, 0.4f, 1.0f);
            var targetPosition = BlockGrid.instance.CellCenterPosition((int)o.position.x, (int)o.position.y);
            lastGhost.transform.localPosition = targetPosition;

            var buttons = lastGhost.GetComponentsInChildren<Button>();
            foreach (var b in buttons)
                b.gameObject.SetActive(false);

            RemoveAllNoGraphicComponent(lastGhost);

            var ri = lastGhost.GetComponentsInChildren<RawImage>();
            foreach (var r in ri)
            {
                Color c = r.color;
                c.a = 0.4f;
                r.color = c;
            }
        }

        /// <summary>
        /// The hand root is the last child of this object so it draws on top; the rotated child
        /// Image uses the "Hand" sprite from Resources and ignores raycasts so it never blocks
        /// input.
        /// </summary>
        private void CreateDragHand(Transform from, Transform to)
        {
            GameObject handRoot = new GameObject("HAND");
            GameObject hand = new GameObject("HAND");
            handRoot.transform.parent = transform;
            hand.transform.SetParent(handRoot.transform);
            handRoot.transform.SetSiblingIndex(transform.childCount - 1);
            handRoot.transform.position = from.position;
            handRoot.transform.localScale = Vector3.one * 1.2f;
            hand.transform.localScale = Vector3.one;
            handFrom = from;
            handTo = to;

            lastHand = hand.AddComponent<Image>();
            lastHand.sprite = Resources.Load<Sprite>("Hand");
            lastHand.raycastTarget = false;
            hand.transform.localRotation = Quaternion.AngleAxis(45, Vector3.forward);
            SetHandTimer();
        }

        /// <summary>
        /// Shows the hand only when at least one world corner of the source rect lies within the
        /// screen rect and the source is active in the hierarchy.
        /// </summary>
        private void HandVisibility()
        {
            lastHand.enabled = false;
            var rect = new Rect(0, 0, Screen.width, Screen.height);
            var rt = handFrom.GetComponent<RectTransform>();
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            foreach (var c in corners)
            {
                if (rect.Contains(c))
                {
                    lastHand.enabled = true;
                    break;
                }
            }
            lastHand.enabled &= handFrom.gameObject.activeInHierarchy;
        }

        private void SetHandTimer()
        {
            // Duration is distance/1000 clamped to 0.5–1.5 seconds, e.g. 300 units gives 0.5, 1200
            // gives 1.2 and 2000 gives 1.5.
            var duration = Mathf.Clamp((handFrom.position - handTo.position).magnitude / 1000.0f, 0.5f, 1.5f);
            handTimer.Start(duration);
            HandVisibility();
        }

        /// <summary>
        /// The expected link is looked up again each frame and both slots are given the same ping
        /// progress.
        /// </summary>
        private void SelectCurrentLinkSlots(float t)
        {
            var serializedL = scheme.GetNextSerializedObject() as SerializedLink;
            var links = scheme.GetDeserializeLinkSlots(serializedL);
            links[0].UpdatePing(t);
            links[1].UpdatePing(t);
        }

        #endregion

    }
}
