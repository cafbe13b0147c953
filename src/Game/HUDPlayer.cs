/*
 * Drives the step-playback HUD: SetStepNum resets the slider, counters and buttons for a new
 * sequence, and SetStep then moves the slider and shows or hides navigation for the current step.
 * Play, Stop and Hide swap which of the play, stop and replay buttons are visible. Awake reads the
 * BLE connection state, and Start sets the main title from PlayerRobot.GetDescriptionByID,
 * translated and uppercased.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Game
{
	public class HUDPlayer : MonoBehaviour
	{
		public Slider slider;
		[Space (5)]
		public Text step;
		public Text totalStep;
		[Space (5)]
		public Button next;
		public Button prev;
		public Button restart;
		[Space (5)]
		public Button play;
		public Button stop;
		public Button replay;
		[Space (5)]
		public GameObject[] iconBleOn;
		public GameObject[] iconBleOff;


		private bool connection;

		public void Play ()
		{
			stop.gameObject.SetActive (true);
			play.gameObject.SetActive (false);
			replay.gameObject.SetActive (true);
		}

		public void Stop ()
		{
			stop.gameObject.SetActive (false);
			play.gameObject.SetActive (true);
			replay.gameObject.SetActive (true);
		}

		public void Hide ()
		{
			stop.gameObject.SetActive (false);
			play.gameObject.SetActive (false);
			replay.gameObject.SetActive (false);
		}

		public void SetStepNum (int num)
		{
			slider.maxValue = num;
			slider.value = 0;
			totalStep.text = "/" + num;
			step.text = "00";
			prev.interactable = false;
			slider.gameObject.SetActive (false);
			restart.gameObject.SetActive (false);

			Hide ();
		}

		/// <summary>
		/// Example: with maxValue 10, SetStep(3) shows "03", enables prev and keeps next visible,
		/// while SetStep(10) hides next and shows restart; the slider itself is hidden only at step
		/// 0.
		/// </summary>
		public void SetStep (int stepIdx)
		{
			slider.value = stepIdx;
			step.text = slider.value.ToString ("00");
			prev.interactable = slider.value != 0;
			next.gameObject.SetActive (slider.value != slider.maxValue);
			restart.gameObject.SetActive (slider.value == slider.maxValue);
			slider.gameObject.SetActive (slider.value != 0);
		}

		void Awake ()
		{
			connection = RobotControllerBLE.isConnectionReady ();
			BLEActive (connection);
		}

		void Start ()
		{
			RobotDescription selected_robot_desription = PlayerRobot.selected_robot_decription;
			string title_robot = PlayerRobot.GetDescriptionByID (LoaderModelTimeline.MODEL_SELECTED, selected_robot_desription._builds);
			GUI_Main_Base.sSetTitle (Localization.getTranslation (title_robot, '$').ToUpper ());
		}

		void Update ()
		{
		}

		void BLEActive (bool active)
		{
		}
	}
}
