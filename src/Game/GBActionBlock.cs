/*
 * Turns a tooltip choice on an action block into a visible option button, and then into a number
 * for the block's LogicBlock. SelectedTooltip takes choices shaped "type_value", shows the match
 * through UpdateGraphic, and counts answered parameters in _first_config_step until the block is
 * placed. SetupLogicBlock reads back the visible button's name with GetActiveParam and maps it,
 * per block type, to a motor, arm, LED, move or turn value. LoadGraphicBlock rebuilds a saved
 * block by replaying the same choice strings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game{
public class GBActionBlock:GraphicBlock
{
	public GameObject ph_params1;

	public GameObject[] gobjs_params1;

	public GBActionBlock()
	{
		
	}

	private void CleanParams(GameObject[] gobjs)
	{
		int i;

		for(i=0;i<gobjs.Length;i++)
		{
			gobjs[i].SetActive(false);
		}
	}

	/// <summary>
	/// The base state change runs first. The switch then resets the answer count and hides all
	/// options for PLACEHOLDER, or starts configuration for CONFIG.
	/// </summary>
	public override void ChangeState(StateGraphicBlock state)
	{
		base.ChangeState(state);
		switch(state)
		{
			case StateGraphicBlock.PLACEHOLDER:

				_first_config_step=0;
				CleanParams(gobjs_params1);
				break;

			case StateGraphicBlock.CONFIG:
				StepConfig(-1);
				break;

			
		}

		
	}
	/// <summary>
	/// Ignored while the grid is deleting. Option buttons stay disabled while the tooltip is open,
	/// and the tooltip answers through SelectedTooltip.
	/// </summary>
	public override void OpenTooltip(GameObject go, GameObject reference)
	{
		if (BlockGrid.instance.deleting) return;
		DisableAllButton();
		UITooltip.Show(reference, SelectedTooltip, go);
	}

	public override void SelectedTooltip(string str_action)
	{
		// A null or one-character answer counts as a cancelled tooltip: buttons come back on and
		// nothing else changes.
		if(str_action == null || str_action.Length <=1)
		{
			EnableActiveButtons();
			return;
		}

		
		string[] ar = str_action.Split('_');

		if(ar.Length<2)
		{
			return;
		}


		string str_type = ar[0];
		UpdateGraphic(str_type,str_action);

		EnableActiveButtons();

		

		if(_actual_state==StateGraphicBlock.PLACED)
		{
			SetupLogicBlock();
		}



		// Each answer advances one parameter. With two parameters, the first answer moves the step
		// to 1 and shows the next step. The second reaches 2, places the block and configures the
		// LogicBlock.
		if(_first_config_step < _parameters.Count)
		{
			_first_config_step ++;
			if(_first_config_step == _parameters.Count)
			{
				SetState(StateGraphicBlock.PLACED);
				SetupLogicBlock();
			}
			else
			{
				StepConfig();
			}
			
		}




	}

	public override void EnableParams(bool value)
	{
		
		foreach( GameObject go in gobjs_params1)
		{
			go.GetComponent<Button>().enabled = value;
		}
	}
	public void UpdateGraphic(string str_type, string str_action)
	{
		if(UpdateSingleSelection(ph_params1, str_type))
		{
			UpdateSingleSelectionButtons(gobjs_params1,str_action);
		}

		
	}

	public void DisableAllButton()
	{
		foreach( GameObject go in gobjs_params1)
		{
			go.transform.GetComponent<Button>().enabled = false;
		}

		if(ph_params1 != null)
			ph_params1.transform.GetComponent<Button>().enabled = false;
		
	}
	public void EnableActiveButtons()
	{
		foreach( GameObject go in gobjs_params1)
		{
			if(go.activeSelf)
				go.transform.GetComponent<Button>().enabled = true;
		}
		
		if(ph_params1 != null && ph_params1.activeSelf)
			ph_params1.GetComponent<Button>().enabled = true;

	}

	/// <summary>
	/// Returns the first visible name, checking the placeholder first, or "none" when nothing is
	/// visible. The value methods below match against this name.
	/// </summary>
	public string GetActiveParam(GameObject ph,GameObject[] ar_params)
	{
		if(ph.activeSelf)return ph.name;

		foreach(GameObject go in ar_params)
		{
			if(go.activeSelf)return go.name;
		}

		return "none";
	}

	private float GetIntensitySingleMotor()
	{
		string command = GetActiveParam(ph_params1, gobjs_params1);
		// A name equal to "cmd_" plus the lowercased first parameter, or one containing "stop",
		// gives 0. Otherwise a name with "left" gives -1 and any other name gives 1.
		if(command=="cmd_"+_parameters[0].ToString().ToLower() || command.Contains("stop"))
		{
			return 0f;
		}
		float output = 1;
		if(command.Contains("left"))
		{
			output=-1;
		}
		return output;


	}
	private float GetIntensityArms()
	{
		RobotDescription robot_description = PlayerRobot.selected_robot_decription;
		// The robot description gives a direction of +1 or -1. "up" returns CLUSTER_VALUE times
		// it, "down" the negative, and a name with neither returns 0.
		float motor_direction = robot_description._arm_motors?1:-1;
        string command = GetActiveParam(ph_params1, gobjs_params1);
        if (command == "cmd_" + _parameters[0].ToString().ToLower() || command.Contains("stop"))
        {
            return 0f;
        }

        if (command.Contains("up"))
		{
			return RobotControllerBLE.CLUSTER_VALUE * motor_direction;
		}
        if (command.Contains("down"))
        {
            return -RobotControllerBLE.CLUSTER_VALUE * motor_direction;
        }

		
		return 0f;
	}
    private int GetLedMode()
    {
        
        string command = GetActiveParam(ph_params1, gobjs_params1);
        // Checks run in the order fix, flash, alt, giving modes 0, 1 and 2; an unmatched name
        // falls back to 0.
        if(command=="cmd_"+_parameters[0].ToString().ToLower() || command.Contains("fix"))
        {
            return 0;
        }
        if (command.Contains("flash"))
        {
            return 1;
        }
        if (command.Contains("alt"))
        {
            return 2;
        }





        return 0;
    }






    private float GetIntensityMove()
    {
		string command = GetActiveParam(ph_params1, gobjs_params1);
		if(command=="cmd_"+_parameters[0].ToString().ToLower() || command.Contains("move_stop"))
		{
			return 0f;
		}
		float output = 0;
		if(command.Contains("move_up"))
		{
			output=1;
		}
		if(command.Contains("move_down"))
		{
			output=-1;
		}

		return output;


	}
	private float GetIntensityTurn()
	{
		string command = GetActiveParam(ph_params1, gobjs_params1);
		if(command=="cmd_"+_parameters[0].ToString().ToLower() || command.Contains("turn_stop"))
		{
			return 0f;
		}
		float output = 0;
		if(command.Contains("turn_right"))
		{
			output=1;
		}
		if(command.Contains("turn_left"))
		{
			output=-1;
		}

		return output;


	}


	/// <summary>
	/// Does nothing when this object has no LogicBlock. MOTOR_1 passes motor index 0, while MOTOR_2
	/// and ARM pass index 1, each followed by a value. LED, move and turn blocks pass one value.
	/// </summary>
	public override void SetupLogicBlock()
	{
		LogicBlock lb = transform.GetComponent<LogicBlock>();
		if(lb==null)return;

		switch(_graphic_block_type)
		{
			case GraphicBlockType.MOTOR_1:
				lb.Setup(new object[] {0,GetIntensitySingleMotor()});
				break;
			
			case GraphicBlockType.MOTOR_2:
				lb.Setup(new object[] {1,GetIntensitySingleMotor()});
				break;


			case GraphicBlockType.ARM:
				lb.Setup(new object[] {1,GetIntensityArms()});
				break;

            case GraphicBlockType.LED:
                lb.Setup(new object[] { GetLedMode() });
                break;

            case GraphicBlockType.MOVE:
				lb.Setup(new object[] {GetIntensityMove()});
				break;

			case GraphicBlockType.TURN:
				lb.Setup(new object[] {GetIntensityTurn()});
				break;

		}
	
	}

	public override object[] GetParamsGraphicBlock()
	{
		LogicBlock lb = GetComponent<LogicBlock>();
		return lb.GetParamsForGraphicBlock();
	}

	public override void LoadGraphicBlock(object[] vars)
	{
		// Marking every parameter answered and the state placed first makes each replayed
		// SelectedTooltip skip step counting and reconfigure the LogicBlock at once.
		_first_config_step = _parameters.Count;
		_actual_state = StateGraphicBlock.PLACED;

		if(_graphic_block_type==GraphicBlockType.MOTOR_1 ||
	   _graphic_block_type==GraphicBlockType.MOTOR_2 ||
	   _graphic_block_type==GraphicBlockType.MOTOR_3)
		{
			float intensity = (float)vars[0];
			// A zero intensity shows the stop choice with no speed choice.
			if(intensity==0)
			{
				SelectedTooltip("rotation_stop");
				return;
			}
			
			if(intensity>0)
			{
				SelectedTooltip("rotation_right");

			}
			else
			{
				SelectedTooltip("rotation_left");
			}

			// Magnitude picks the speed: -0.5 gives rotation_left then speed_1, while 1 gives
			// rotation_right then speed_2.
			if(Mathf.Abs(intensity)>=1)
			{
				SelectedTooltip("speed_2");
			}
			else
			{
				SelectedTooltip("speed_1");
			}
		}

		if(_graphic_block_type==GraphicBlockType.ARM)
		{
			// Saved with the robot's arm direction, as GetIntensityArms gives it.
			float intensity =(float)vars[0] * (PlayerRobot.selected_robot_decription._arm_motors?1:-1);
			// Multiplying by the same sign undoes it. With that flag false, a saved -CLUSTER_VALUE
			// turns positive and selects arm_up; 0 selects nothing.
			if(intensity>0)
			{
				SelectedTooltip("arm_up");
			}
			else if(intensity<0)
			{
				SelectedTooltip("arm_down");

			}
		}

        if (_graphic_block_type == GraphicBlockType.LED)
        {
            Debug.Log("LED BLOCK: SelectedTooltip()");
            int mode = (int)vars[0];
            if(mode==0)
            {
                SelectedTooltip("led_fix");
            }else if (mode == 1)
            {
                SelectedTooltip("led_flash");
            }
            else if (mode == 2)
            {
                SelectedTooltip("led_alt");
            }
        }

        // Turn blocks have no speed choice, so only the sign matters.
        if (_graphic_block_type == GraphicBlockType.TURN)
		{
			float intensity =(float)vars[0];
			if(intensity==0)
			{
				SelectedTooltip("turn_stop");
			}
			else if(intensity<0)
			{
				SelectedTooltip("turn_left");

			}
			else 
			{
				SelectedTooltip("turn_right");

			}
		}

		if(_graphic_block_type==GraphicBlockType.MOVE)
		{
			float intensity =(float)vars[0];
			// A zero move selects move_stop and speed_0, then skips the direction and speed
			// choices.
			if(intensity==0)
			{
				SelectedTooltip("move_stop");
				SelectedTooltip("speed_0");
				return;
			}
			
			if(intensity>0)
			{
				SelectedTooltip("move_up");

			}
			else 
			{
				SelectedTooltip("move_down");
			}

			if(Mathf.Abs(intensity)>=1)
			{
				SelectedTooltip("speed_2");
			}
			else
			{
				SelectedTooltip("speed_1");
			}
		}
		
	}
}
}
