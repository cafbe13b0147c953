/*
 * Drives a tutorial as a chain of Step assets acting on scene objects that register under string
 * ids. LoadTutorial resets shared static state and picks a tutorial. Each registration hands the
 * next block of action steps to that id, and RunTutorial starts NextStep, which enables the
 * current subject and then resolves the step. Listeners, input callbacks and popups call back into
 * NextStep, so steps can chain inside one call. Most state is static and shared through the single
 * instance kept across scene loads.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Reflection;
using Game;

namespace Tutorial
{
    public class TutorialRuntime : MonoBehaviour
    {
        // La runtime segue la seguente catena di comando:
        // StartTutorial -> NEW STEP -> RESOLVE -> WAITPOINTERUP -> DESTROY LISTENER -> POINTERUPCALLBACK -> NEW STEP

        public static TutorialRuntime instance;
        /// <summary>
        /// Found by Init and hidden there; OpenTutorialTooltip fills its child Text and shows it.
        /// </summary>
        public GameObject tooltip;
        /// <summary>
        /// Material given to every highlight copy in place of the source image's material.
        /// </summary>
        public Material glow;
        /// <summary>
        /// Read by each TutorialGlow through GlowCurve as a size multiplier; a value of 1 keeps the
        /// padded highlight size.
        /// </summary>
        public AnimationCurve curve;

        [SerializeField]
        protected List<Tutorial> tutorials;

        protected static Tutorial currentTutorial;
        protected static Step currentStep;
        /// <summary>
        /// -1 means no step yet. NextStep increments before reading, so the first step is index 0
        /// and reaching index Count ends the tutorial.
        /// </summary>
        protected static int stepIndex = -1;
        /// <summary>
        /// Alpha is about 0.9; TutorialGlow fades from it to 0.2 in each cycle.
        /// </summary>
        protected static Color glowColor = new Color(1.0f, 1.0f, 1.0f, 230.0f / 255.0f);

        /// <summary>
        /// Counts registrations since the last reset, overwrites included; TutorialObject turns it
        /// into its next id.
        /// </summary>
        private static int itemCount = 0;
        /// <summary>
        /// Cursor into the steps for AssignStepsID, so each registration continues where the
        /// previous one stopped.
        /// </summary>
        private static int stepCount = 0;

        protected static Dictionary<string, TutorialObject> tutorialRegister = new Dictionary<string, TutorialObject>();

        /// <summary>
        /// When set, NextStep calls ForceResolve instead of Resolve.
        /// </summary>
        protected static bool forceEnd = false;
        protected static bool tutorialEnded = false;

        public static int RegisterCount
        {
            get { return itemCount; }
        }

        public static Color GlowColor
        {
            get { return glowColor; }
        }

        public static AnimationCurve GlowCurve
        {
            get { return instance.curve; }
        }

        private float valueExpected;
        /// <summary>
        /// Only the most recent highlight is tracked, and this is the one DisableHighlight and
        /// ResetEffects destroy.
        /// </summary>
        private GameObject lastHighlight;

        #region METHODS
        /// <summary>
        /// Hook called by NextStep for popup and new-phase steps that are not the last; the base
        /// does nothing.
        /// </summary>
        public virtual void GetNextTutorialObject()
        {

        }

        /// <summary>
        /// Step.Resolve indexes the result by ActionType, so overrides must return one entry per
        /// ActionType in enum order; the base returns null.
        /// </summary>
        public virtual string[] GetTrueActionTypes()
        {
            return null;
        }

        /// <summary>
        /// Looks up a public method by name on the runtime's actual type, so subclass methods are
        /// found, and invokes it on the instance with p. A missing method or a null return, which
        /// includes void methods, gives false; any other return is cast to bool.
        /// </summary>
        public static bool Execute(string method, params object[] p)
        {
            MethodInfo mInfo = instance.GetType().GetMethod(method);
            if (mInfo != null)
            {
                object ret = mInfo.Invoke(instance, p);
                if(ret != null)
                {
                    return (bool)ret;
                }
                return false;
            }
            return false;
        }
        #endregion

        #region UNITY EVENT FUNCTION
        /// <summary>
        /// The first instance becomes the singleton, and its object survives scene loads; any later
        /// copy destroys its own object.
        /// </summary>
        public virtual void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this);
                Debug.Log("AWAKE");
            }
            else if (instance != this) Destroy(gameObject);
        }

        public virtual void Start()
        {
            Init();
            Debug.Log("START");
        }

        public virtual void Init()
        {
			// Requires a TutorialTooltip in the scene at Start; it stays hidden until a step opens
			// it.
			tooltip = FindObjectOfType<TutorialTooltip>().gameObject;
			tooltip.SetActive(false);
		}
#endregion

        /// <summary>
        /// A repeated id replaces the previous object, but itemCount still grows. Setting
        /// registered ends that object's polling coroutine, and AssignStepsID needs currentTutorial
        /// to be loaded.
        /// </summary>
        public static void RegisterObject(string id, TutorialObject objReference)
        {
            if (tutorialRegister.ContainsKey(id))
            {
                Debug.Log("KEY OVERWRITE!");
                DeregisterObject(id);
            }
            Debug.Log("REGISTERED: " + id + " - " + objReference.name);

            tutorialRegister.Add(id, objReference);
            objReference.registered = true;
            ++itemCount;

            AssignStepsID(id, objReference);
        }

        public static void DeregisterObject(string id)
        {
            tutorialRegister.Remove(id);
        }

        /// <summary>
        /// Skips popup and new-phase steps from stepCount, then gives id to each following step up
        /// to the next popup, new-phase step or the end. With steps POPUP, ACTION, ACTION, POPUP,
        /// ACTION, the first registration takes steps 1 and 2 and stops at 3, and the second skips
        /// 3 and takes 4, so objects must register in step order.
        /// </summary>
        public static void AssignStepsID(string id, TutorialObject to)
        {
            if (stepCount < currentTutorial.steps.Count)
            {
                Step step = currentTutorial.steps[stepCount];
                while (step.stepType == StepType.POPUP || step.stepType == StepType.NEW_PHASE)
                {
                    ++stepCount;
                    if (stepCount >= currentTutorial.steps.Count) break;
                    step = currentTutorial.steps[stepCount];
                }
                while (step.stepType != StepType.POPUP && step.stepType != StepType.NEW_PHASE)
                {
                    Debug.Log("STEP#" + stepCount + " ID: " + id + " - " + to.name);
                    step.subjectId = id;
                    ++stepCount;
                    if (stepCount >= currentTutorial.steps.Count) break;
                    step = currentTutorial.steps[stepCount];
                }
            }
        }

        #region TUTORIAL_FLOW_CONTROLLER
        protected static void ResetTutorial()
        {
            // Clearing registered does not restart an object's coroutine, which ended on
            // registration; objects register again only through a new EnableTO call.
            foreach (TutorialObject to in tutorialRegister.Values)
            {
                to.registered = false;
            }

            stepCount = 0;
            itemCount = 0;
            forceEnd = false;
            tutorialEnded = false;
            stepIndex = -1;
            tutorialRegister.Clear();
        }

        public virtual void LoadTutorial(int index)
        {
            // An index past the list is ignored and leaves the current tutorial and state
            // untouched. A valid index resets everything first but does not start the tutorial;
            // RunTutorial does.
            if (index >= instance.tutorials.Count)
            {
                return;
            }

            ResetTutorial();

            currentTutorial = instance.tutorials[index];

            Debug.Log("CURR_TUT :: " + index);
        }

        public virtual void RunTutorial()
        {
            // Does nothing without steps or after EndTutorial, until a reset clears tutorialEnded.
            if (currentTutorial == null || currentTutorial.steps.Count == 0 || tutorialEnded) return;
            Debug.Log("Tutorial Running...");
            NextStep(); // parte solo quando ha ricevuto l'id delle unit
        }

        public static void ReloadTutorial()
        {
            // Clears the register, so steps restart from index 0 while their subject ids point at
            // nothing until objects register again.
            ResetTutorial();
            instance.RunTutorial();
        }

        public virtual void EndTutorial()
        {
            Debug.Log("Tutorial Ended");
            // Blocks RunTutorial and SkipTutorial until the next reset; it also removes any
            // highlight and slides the tooltip closed.
            tutorialEnded = true;
            instance.ResetEffects();
            TutorialTooltip.CloseTooltip();
        }

        // skippa il tutorial, forzando lo svolgimento degli step
        public virtual void SkipTutorial()
        {
            // Forces the current action, then advances until stepIndex reaches the step count.
            // With forceEnd set, each NextStep calls ForceResolve, which never advances, so this
            // loop does the advancing. With 5 steps at index 2, it runs steps 3 and 4, and the
            // third call ends the tutorial.
            if (currentTutorial == null || currentTutorial.steps.Count == 0 || tutorialEnded) return;
            forceEnd = true;
            if (currentStep != null && currentStep.stepType == StepType.ACTION)
            {
                currentStep.ForceResolve(null);
            }
            while (stepIndex < currentTutorial.steps.Count)
            {
               instance.SkipStep();
            }
            // Listeners added before the skip would otherwise stay on their objects.
            TutorialListener[] listeners = FindObjectsOfType<TutorialListener>();
            foreach (TutorialListener tl in listeners)
            {
                Destroy(tl);
            }
        }

        public virtual void NextStep()
        {
            // Resolve may call back into NextStep through highlights and skipped steps, so several
            // steps can run within one call.
            ++stepIndex;
            Debug.Log("Step#" + stepIndex);
            if (stepIndex < currentTutorial.steps.Count)
            {
                // Disables buttons and input fields on every active TutorialObject in the scene,
                // registered or not, before the current subject is enabled.
                instance.EnableAllObject(false, false);
                TutorialTooltip.CloseTooltip();
                currentStep = currentTutorial.steps[stepIndex];

                // The last step always takes the other branch, so even a final popup enables its
                // subject if one is registered.
                if (stepIndex != currentTutorial.steps.Count - 1 && (currentStep.stepType == StepType.POPUP || currentStep.stepType == StepType.NEW_PHASE))
                {
                    instance.GetNextTutorialObject();
                }
                else
                {
                    TutorialObject to;
                    // An unregistered subject leaves everything disabled.
                    if (tutorialRegister.TryGetValue(currentStep.subjectId, out to))
                    {
                        instance.EnableObject(to.gameObject, true);
                    }
                }

                if (!forceEnd)
                {
                    currentStep.Resolve(GetTargetObject());
                }
                else
                {
                    currentStep.ForceResolve(GetTargetObject());
                }
            }
            else
            {
                instance.EndTutorial();
            }
        }

        public virtual void SkipStep()
        {
            NextStep();
        }

        public virtual void PointerUpCallback(MonoBehaviour comp)
        {
            // The highlight goes before NextStep runs, since the next step may create a new
            // highlight that this call would otherwise destroy.
            DisableHighlight(GetTargetObject());
            Destroy(comp);
            NextStep();
        }

        #region TUTORIAL_TOOLS
        public static void HighlightObject(GameObject go)
        {
            // Does not wait for input: the glow stays through the next step until a click
            // callback, correct input or ResetEffects removes it.
            instance.CreateHighlight(go);
            instance.NextStep();
        }

        public static void DisableHighlight(GameObject go = null)
        {
            // The argument is ignored and only the stored highlight is destroyed, so null is
            // accepted.
            if (instance.lastHighlight == null) return;
            Destroy(instance.lastHighlight);
        }


        public static void WaitInput(float value)
        {
            instance.valueExpected = value;
            GameObject targetObj = GetTargetObject();
            // The listener stays until the expected value is entered, so wrong entries can be
            // retried.
            targetObj.GetComponent<InputField>().onEndEdit.AddListener(delegate { instance.InputCallback(); });
        }

        public virtual void InputCallback()
        {
            Debug.Log("INPUT CALLBACK");
            GameObject targetObj = GetTargetObject();
            string text = targetObj.GetComponent<InputField>().text;
            float val = 0;
            // Text that is not a number is ignored without a message. The comparison is exact, so
            // 2.50 matches 2.5 but 2.49 does not.
            if (float.TryParse(text, out val))
            {
                if (val == valueExpected)
                {
                    DisableHighlight(targetObj);
                    Destroy(targetObj.GetComponent<TutorialListener>());
                    // Removing all onEndEdit listeners also drops any other listeners on the
                    // field.
                    targetObj.GetComponent<InputField>().onEndEdit.RemoveAllListeners();
                    targetObj.GetComponent<InputField>().enabled = false;
                    NextStep();
                }
                else
                {
                    SystemPopup.OpenSimplePopUp("$412$ERRORE", "$511$Input errato! Valore atteso: " + valueExpected, EmptyResponse);
                }
            }
        }

        public virtual void OpenTutorialTooltip(string displayText)
        {
			// Uses the first Text found under the tooltip object.
			Text t = instance.tooltip.GetComponentInChildren<Text>();
			t.text = displayText;
			instance.tooltip.SetActive(true);
		}

        // disabilita eventuali effetti ancora attivi
        public void ResetEffects()
        {
            if (lastHighlight != null) Destroy(lastHighlight);
        }

        protected virtual void CreateHighlight(GameObject target)
        {
            lastHighlight = new GameObject("HIGHLIGHT");
            // Tries Image first and RawImage only if the target has no Image. Adding either also
            // gives the new object a RectTransform, which the following lines need.
            if(CopyComponent<Image>(target, lastHighlight, this.glow) == null && CopyComponent<RawImage>(target, lastHighlight, this.glow) == null)
            {
                Destroy(lastHighlight);
                Debug.LogError("Nessuna immagine disponibile");
                return;
            }
            
            RectTransform targetRect = target.GetComponent<RectTransform>();
            RectTransform highlightRect = lastHighlight.GetComponent<RectTransform>();
            highlightRect.parent = targetRect.parent;
            highlightRect.pivot = targetRect.pivot;
            highlightRect.anchorMin = targetRect.anchorMin;
            highlightRect.anchorMax = targetRect.anchorMax;
            // Padding is the mean of 15% of the width and 15% of the height, at least 20: 200x100
            // gives 22.5, and 80x40 gives 9, raised to 20.
            float highlightValue = ((targetRect.rect.size.x * 0.15f) + (targetRect.rect.size.y * 0.15f)) * 0.5f;

            if (highlightValue < 20) highlightValue = 20;

            highlightRect.localScale = targetRect.localScale;
            highlightRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetRect.rect.size.x + highlightValue);
            highlightRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetRect.rect.size.y + highlightValue);
            // Growth is shifted by the pivot so the highlight stays centred on the target.
            Vector2 offset = new Vector2(
                (targetRect.pivot.x - 0.5f) * highlightValue,
                (targetRect.pivot.y - 0.5f) * highlightValue
            );

            highlightRect.anchoredPosition = targetRect.anchoredPosition + offset;

            // Placing the highlight at the target's index pushes the target one place later, so
            // the target draws on top of the glow.
            highlightRect.SetSiblingIndex(targetRect.GetSiblingIndex());

            TutorialGlow glow = lastHighlight.AddComponent<TutorialGlow>();
            // These are the base values TutorialGlow scales from. AddComponent has already run its
            // Awake, so this 0.9 s start replaces the one made there.
            glow.sizeGlow = highlightRect.rect.size;
            glow.positionGlow = highlightRect.anchoredPosition;
            glow.timerGlow.Start(0.9f, Timer.Type.NORMAL);
        }

        protected virtual void EnableObject(GameObject go, bool value)
        {
            // Only the object and its direct children are changed; deeper descendants keep their
            // state.
            Button butt = go.GetComponent<Button>();
            if (butt != null) butt.enabled = value;
            InputField inputField = go.GetComponent<InputField>();
            if (inputField != null) inputField.enabled = value;
            foreach (Transform child in go.transform)
            {
                butt = child.GetComponent<Button>();
                if (butt != null) butt.enabled = value;
                inputField = child.GetComponent<InputField>();
                if (inputField != null) inputField.enabled = value;
            }
        }

        protected void EnableAllObject(bool value, bool onlyTutorial = true)
        {
            if (onlyTutorial)
            {
                foreach (TutorialObject to in tutorialRegister.Values)
                {
                    EnableObject(to.gameObject, value);
                }
            }
            else
            {
                // FindObjectsOfType returns only active objects, so inactive ones are left as they
                // are.
                TutorialObject[] tos = FindObjectsOfType<TutorialObject>();
                foreach (TutorialObject to in tos)
                {
                    EnableObject(to.gameObject, value);
                }
            }
        }

        public static void CloseTutorialTooltip()
        {
            if (instance.tooltip.activeSelf) instance.tooltip.SetActive(false);
        }
        #endregion

        public static bool CheckIsTutorial(string id)
        {
            // The id is not checked; any id passes once a tutorial is loaded.
            if (currentTutorial == null) return false;
            return true;
        }

        public static GameObject GetTargetObject()
        {
            TutorialObject to;
            // Null when the subject is unregistered or its object has been destroyed.
            if(tutorialRegister.TryGetValue(currentStep.subjectId, out to) && to != null)
            {
				return to.gameObject;
            }
            return null;
        }
        #endregion

        public static void ClosePopupCallback(RESPONSE_POPUP rp)
        {
            if (rp == RESPONSE_POPUP.OK)
            {
                Debug.Log("Popup closed");
            }
        }

        /// <summary>
        /// No-op callback for the wrong-input popup, leaving the step active.
        /// </summary>
        public void EmptyResponse(RESPONSE_POPUP rp)
        {

        }

        /// <summary>
        /// Copies public instance fields and readable, writable public properties from the source's
        /// actual type onto an existing or new component of that type on the destination. It skips
        /// name and null values and puts the given material in place of the source's. Returns null
        /// when the source lacks T.
        /// </summary>
        T CopyComponent<T>(GameObject from, GameObject to, Material material = null) where T : Component
        {
            T original = from.GetComponent<T>();
            if (original == null) return null;
            System.Type type = original.GetType();
            T copy = to.GetComponent(type) as T;
            if(!copy) copy = to.AddComponent(type) as T;
            System.Reflection.FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                if (field.IsStatic) continue;
                field.SetValue(copy, field.GetValue(original));
            }

            System.Reflection.PropertyInfo[] props = type.GetProperties();
            foreach (PropertyInfo prop in props)
            {
                if (!prop.CanWrite || !prop.CanRead || prop.Name == "name") continue;
                if (material != null && prop.Name == "material")
                {
                    prop.SetValue(copy, material, null);
                }
                else
                {
                    object newProp = prop.GetValue(original, null);
                    if(newProp != null)
                        prop.SetValue(copy, newProp, null);
                        
                }
            }
            return copy;
        }

    }
}
