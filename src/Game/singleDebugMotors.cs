/*
 * Shows one motor's state as a colour and its power as text. SetValueMotor stores the values, and
 * Update repaints them every frame. Forward is green, backward is red, and any other state,
 * including the initial brake, is white.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class singleDebugMotors : MonoBehaviour 
	{
		public Image 	img_value;
		public Text 	txt_value;

		private int 	_actual_state;
		private float 	_actual_power;

		void Start () 
		{
			this._actual_state = BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE;
			this._actual_power = 0;
		}

		public void SetValueMotor(int p_state, float p_power)
		{
			this._actual_power = p_power;
			this._actual_state = p_state;
		}
		
		void Update () 
		{
			Color _actual_color = Color.white;

			if(this._actual_state == BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD)
				{ _actual_color = Color.green; }
			else
				if(this._actual_state == BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD)
					{ _actual_color = Color.red; }

			this.img_value.color = _actual_color;
			// The power is shown with the default float ToString formatting.
			this.txt_value.text = this._actual_power.ToString();
		}
	}
}
