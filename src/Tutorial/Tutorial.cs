/*
 * Holds the data for each tutorial step and carries out a step against the object the runtime
 * passes in. Resolve opens a popup whose OK advances the runtime. For an action step it shows the
 * tooltip text and sets up the matching click listener, highlight, input wait or runtime method,
 * and it skips steps it cannot handle. ForceResolve is the path used while skipping, finishing an
 * action without waiting. Tutorial is just the ordered step list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace Tutorial
{
    [Serializable]
    public class Step : UnityEngine.ScriptableObject
    {
        public StepType stepType;
        public ActionType actionType;
        public string action;
        public int actionIndex;
        public string tag;
        public string nameInScene;
        public string subjectId;

        public string displayText;
        public Texture2D imgToAdd;
        public float inputValue;

        /// <summary>
        /// Resets a step to a popup with no action, text or image; other fields keep their values.
        /// </summary>
        public virtual void Init()
        {
            stepType = StepType.POPUP;
            actionType = ActionType.NONE;
            displayText = string.Empty;
            imgToAdd = null;
        }

        public virtual void Resolve(GameObject target)
        {
            // Entries are compared with action by ActionType index, so this array must hold one
            // string per ActionType in enum order.
            string[] actionTypes = TutorialRuntime.instance.GetTrueActionTypes();

            if (stepType == StepType.POPUP)
            {
                if (imgToAdd != null)
                {
                    // The image object is built here and handed to the popup, sized to the
                    // texture's own pixel size.
                    GameObject im = new GameObject("PopupImage");
                    RawImage ri = im.AddComponent<RawImage>();
                    ri.texture = imgToAdd;
                    ri.SetNativeSize();

                    Game.SystemPopup.OpenImagePopUp("$004$TUTORIAL", displayText, im, PopupCallback);
                }
                else
                {
                    Game.SystemPopup.OpenSimplePopUp("$004$TUTORIAL", displayText, PopupCallback);
                }
            }
            else if (stepType == StepType.ACTION)
            {
                TutorialListener listener = null;
                if (displayText.Length > 0)
                {
                    string txt = displayText;
                    // Only text carrying the localization delimiter is translated; plain text is
                    // shown as written.
                    if (Game.Localization.hasDelimiter(txt))
                    {
                        txt = Game.Localization.getTranslation(txt, '$');
                    }
                    TutorialRuntime.instance.OpenTutorialTooltip(txt);
                }

                if (action == actionTypes[(int)ActionType.CLICK])
                {
                    Debug.Log("ACTION CLICK");
                    // listener aggiunto ovunque tranne che sul back (il back invia segnalazione in una maniera differente)
                    if (target.name != "button_back") listener = target.AddComponent<TutorialListener>();
                }
                else if (action == actionTypes[(int)ActionType.HIGHLIGHT])
                {
                    Debug.Log("ACTION HIGHLIGHT");
                    // HighlightObject advances to the next step at once, so this step does not
                    // wait for the user.
                    TutorialRuntime.HighlightObject(target);
                }
                else if (action == actionTypes[(int)ActionType.INPUT])
                {
                    Debug.Log("ACTION INPUT");
                    TutorialRuntime.WaitInput(inputValue);
                }
                else if (action == actionTypes[(int)ActionType.PLACE])
                {
                    Debug.Log("ACTION PLACE");
                    // Execute calls these by name on the runtime instance and returns false if the
                    // method is absent, leaving the step as it is.
                    TutorialRuntime.Execute("PlaceGhost");
                }
                else if (action == actionTypes[(int)ActionType.LINK])
                {
                    Debug.Log("ACTION LINK");
                    TutorialRuntime.Execute("EnableTargetSlots");
                }
                else if (action == actionTypes[(int)ActionType.EDIT])
                {
                    Debug.Log("ACTION EDIT");
                    // lascio l'azione collegata al tooltip
                }
                else  // se non è stato definito un comportamento si salta lo step
                {
                   // SkipStep calls NextStep, so the following step resolves inside this call.
                   TutorialRuntime.instance.SkipStep();
                }
            }
            else  // se non è stato definito un comportamento si salta lo step
            {
                TutorialRuntime.instance.SkipStep();
            }
        }

        public virtual void ForceResolve(GameObject target) // forza la risoluzione dello step
        {
            // Popups and phase markers need no forcing. Actions are compared with literal names
            // here, and CLICK and INPUT fall through with nothing done.
            if (stepType == StepType.POPUP || stepType == StepType.NEW_PHASE)
            {
                return;
            }

            if (action == "HIGHLIGHT")
            {
                TutorialRuntime.DisableHighlight(target);
            }
            else if (action == "PLACE" || action == "LINK")
            {
                TutorialRuntime.Execute("ForceDeserializeStep");
            }
            else if (action == "EDIT")
            {
                TutorialRuntime.Execute("SkipEdit");
            }
        }

        public void PopupCallback(Game.RESPONSE_POPUP rp)
        {
            // Any other response leaves the tutorial on this step.
            if(rp == Game.RESPONSE_POPUP.OK)
            {
                TutorialRuntime.instance.NextStep();
            }
        }
    }

    public class Tutorial : UnityEngine.ScriptableObject
    {
        public List<Step> steps;
    }

    public class TutorialCreator
    {
        public static Tutorial Create(string name)
        {
            Tutorial tutorial = ScriptableObject.CreateInstance<Tutorial>();
            return tutorial;
        }

        static string relAssetPath = "Assets";
    }
}
