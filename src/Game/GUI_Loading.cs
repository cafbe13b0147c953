/*
 * Each frame this shows the loading progress from LoaderModelTimeline; when it reaches exactly 1
 * the HUD turns on and this object destroys itself. It also polls BLE readiness and switches the
 * on/off icons only when that state changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Game;

namespace Game
{
	public class GUI_Loading : MonoBehaviour 
	{
		[Space(5)]
		public GameObject HUD;
		public Slider loading;
		[Space(5)]
		public GameObject[] iconBleOn;
		public GameObject[] iconBleOff;

		private bool connection;

		void Awake()
		{
			connection = RobotControllerBLE.isConnectionReady();
			BLEActive(connection);
		}
		void Update () 
		{
			loading.value = LoaderModelTimeline.loadingProgress;

			if(loading.value == 1)
			{
				HUD.SetActive(true);
				Destroy(gameObject);
			}

			bool connectionTest = RobotControllerBLE.isConnectionReady();

			if (connectionTest != connection) {
				BLEActive (connectionTest);
			}

			connection = connectionTest;
		}

		void BLEActive(bool active)
		{
			foreach(GameObject bleOn in iconBleOn)
			{
				bleOn.SetActive(active);
			}

			foreach(GameObject bleOff in iconBleOff)
			{
				bleOff.SetActive(!active);
			}
		}
	}
}
