/*
 * Shows the robot battery as four notch objects, polling RobotControllerBLE.BatteryValue each
 * frame and redrawing only when the value changes.
 */
using UnityEngine;

namespace Game
{
    public class GUI_BatteryLevel : MonoBehaviour
    {
        [SerializeField] GameObject batteryTop;
        [SerializeField] GameObject batteryBar1;
        [SerializeField] GameObject batteryBar2;
        [SerializeField] GameObject batteryBottom;
        GameObject[] batteryNotches = new GameObject[4];

        float lastValue = 0f;

        void Awake()
        {

        }

        void Start()
        {
            // Ordered bottom to top, so lighting from index 0 fills the notches upward.
            batteryNotches[0] = batteryBottom;
            batteryNotches[1] = batteryBar2;
            batteryNotches[2] = batteryBar1;
            batteryNotches[3] = batteryTop;

            UpdateBatteryLevel(RobotControllerBLE.BatteryValue());
        }


        // Update is called once per frame
        void Update()
        {
            float v = RobotControllerBLE.BatteryValue();
            if (v != lastValue)
            {
                UpdateBatteryLevel(v);
            }
        }

        public void UpdateBatteryLevel(float lvl = 0)
        {
            lastValue = lvl;

            // A level of 0.6 gives round(2.4) = 2 notches, turning on batteryBottom and
            // batteryBar2. A level of 1 or more lights all four, and 0 lights none.
            int notches = Mathf.RoundToInt( lvl * 4f );
            for (int i = 0; i < batteryNotches.Length; i++)
            {
                batteryNotches[i].SetActive(notches > i);
            }
            
        }
    }
}
