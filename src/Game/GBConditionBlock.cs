/*
 * Configures a condition block in two stages: first a controller, either a timer or a sensor, then
 * a number of seconds or an on/off state. Choosing a controller makes AddLogic build a child
 * GameObject carrying the LogicBlock type for that condition, replacing the previous child.
 * SetupLogicBlock configures that child and hands it to this object's own LogicBlock. Choices
 * arrive in SelectedTooltip as "controller_x" or "active_y", either from the tooltip or replayed
 * by LoadGraphicBlock. The timer path continues through ShowInputField and WriteInput.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game{
public class GBConditionBlock:GraphicBlock
{
	
	public delegate void PlacedState();
	public GameObject[] _gobjs_conditions;

	public GameObject _go_acive_empty;
	public GameObject[] _gobjs_active;

	public GameObject _exit_link;
	public Text _txt_sec;
	/// <summary>
	/// Set by StepConfig(PlacedState) and invoked when the state changes to PLACED.
	/// </summary>
	public PlacedState _placed_state;
	public InputField _select_loop;
	private GB_ConditionType defaultCondition = GB_ConditionType.TIMER;
	private const string DEFAULT_SECONDS = "3";
	private GB_ConditionType _selcted_condition;

	private LogicBlock _logic_block_active;
	private float _f_timer;




	public GBConditionBlock()
	{
		
	}

	private void CleanAll()
	{
		foreach(GameObject go in _gobjs_conditions)
		{
			go.SetActive(false);
		}

		foreach( GameObject go in _gobjs_active)
		{
			go.SetActive(false);
		}
		_go_acive_empty.SetActive(false);
		_select_loop.gameObject.SetActive(false);
		_txt_sec.gameObject.SetActive(false);

	}
	/// <summary>
	/// Ignored while the grid is deleting. Hides every option and drops the second parameter, so
	/// configuration restarts from the controller step.
	/// </summary>
	public void ResetLogicBlock()
	{
		if (BlockGrid.instance.deleting) return;
		CleanAll();
		if(_parameters.Count >1)
		_parameters.RemoveAt(1);
		StepConfig(0);
	}

	public override void ChangeState(StateGraphicBlock state)
	{
		// This switch runs before the base state change, so the PLACED callback fires first.
		switch(state)
		{
			case StateGraphicBlock.PLACEHOLDER:

				_first_config_step=0;
				CleanAll();
				_logic_block_active=null;
				break;

			case StateGraphicBlock.CONFIG:
				StepConfig(-1);
				break;

			case StateGraphicBlock.PLACED:
				if(_placed_state!=null) _placed_state();
					break;

			
		}
		base.ChangeState(state);
		
	}

	/// <summary>
	/// The default "3" goes through WriteInput at once, so the timer is placed with 3 seconds even
	/// if nothing is typed.
	/// </summary>
	public override void ShowInputField()
	{
		EnableAllButton(false);
		_txt_sec.gameObject.SetActive(true);
		_select_loop.gameObject.SetActive(true);
		_select_loop.text = DEFAULT_SECONDS;
		WriteInput(_select_loop.text);
		StartCoroutine(WaitEndFrame());
	}

	/// <summary>
	/// Waits for the end of the frame, then selects the whole text so typing replaces the default.
	/// </summary>
	IEnumerator WaitEndFrame () {
    yield return new WaitForEndOfFrame();
    _select_loop.caretPosition = 0;
    _select_loop.selectionAnchorPosition = _select_loop.text.Length;
	}

	public void WriteInput(string str_edit)
	{

		if(str_edit == null || str_edit.Length <=0)
		{
			str_edit = _select_loop.text;
		}
		else
		{
			_select_loop.text = str_edit;
		}
		
		// float.TryParse uses the current culture. On failure the timer becomes 0 and the block
		// stays unplaced. On success, for example "2.5" gives 2.5 seconds, the logic is configured
		// and the block placed.
		bool r = float.TryParse(str_edit,out _f_timer);

		
		if(!r)
		{
			_f_timer = 0;
			return;
		}
		Debug.Log("WI ::"+str_edit);
		SetupLogicBlock();
		_first_config_step = _parameters.Count;
		SetState(StateGraphicBlock.PLACED);
		EnableAllButton(true);

	}
	public override void OpenTooltip(GameObject go, GameObject reference)
	{
		if (BlockGrid.instance.deleting) return;
		EnableAllButton(false);
		if(Tutorial.BlockProgramTutorial.isActive && go.name.Contains("controller")){
			_select_loop.gameObject.SetActive(true);
		}
		UITooltip.Show(reference, SelectedTooltip, go);
	}

	public override void SelectedTooltip(string str_condition)
	{
		_select_loop.gameObject.SetActive(false);
		// A cancelled tooltip re-selects the current condition, or TIMER when none is set, by
		// calling itself with for example "controller_timer".
		if(str_condition == null || str_condition.Length <=1)
		{
			string condition = "controller_";
			if(_selcted_condition!=GB_ConditionType.NONE)
			{
				condition+=_selcted_condition.ToString().ToLower();
				SelectedTooltip(condition);
			}
			else
			{
				condition+=defaultCondition.ToString().ToLower();
				SelectedTooltip(condition);
			}
			return;
		}

		
		string[] ar = str_condition.Split('_');

		if(ar.Length<2)
		{
			return;
		}


		// For "controller_ir1" the type is "controller" and the value "ir1". AddLogic uppercases
		// the value and parses it as a GB_ConditionType, which throws when no such name exists.
		string str_type = ar[0];
		string str_value = ar[1];

		if(str_type=="controller")
		{
			if(_parameters.Count>=2)
				_parameters.RemoveAt(1);

			UpdateGraphicCondition(str_condition);
			if(str_value!=GB_ConditionType.TIMER.ToString().ToLower())
			{
				
				
				
				// Sensors need an on/off state. The empty placeholder appears, all states are
				// hidden, and "active_on" is chosen by default, which places the block.
				SetSecondParameter(GB_ParameterType.ACTIVE);
				_go_acive_empty.SetActive(true);
				foreach(GameObject go in _gobjs_active)
				{
					go.SetActive(false);
				}
				AddLogic(str_value);
				SelectedTooltip("active_on");
				_first_config_step = _parameters.Count;

			}
			else
			{
				
				SetSecondParameter(GB_ParameterType.INPUT_TEXT);
				AddLogic(str_value);
				ShowInputField();


			}
			
		}
		else if(str_type=="active")
		{
			
			_go_acive_empty.SetActive(false);
			foreach(GameObject go in _gobjs_active)
			{
				// Only the button named "cmd_" plus the whole choice, for example
				// "cmd_active_off", stays visible and clickable.
				string match_name = "cmd_"+str_condition;
				go.SetActive(go.name==match_name);

				Button button = go.transform.GetComponent<Button>();
                if (button != null)
                {
                    button.enabled = go.name == match_name;
                }
			}
			SetState(StateGraphicBlock.PLACED);
			SetupLogicBlock();

		}

		EnableAllButton(true);

	}

	/// <summary>
	/// Slot 1 of _parameters holds the kind of second answer; it is appended when missing and
	/// replaced otherwise.
	/// </summary>
	private void SetSecondParameter(GB_ParameterType pt)
	{
		if(_parameters.Count<=1)
		{
			_parameters.Add(pt);
		}
		else
		{
			_parameters[1] = pt;
		}
	}

	private IEnumerator NextStepConfig(int n_step)
	{
		yield return new WaitForSeconds(0.15f);
		StepConfig(n_step);
	}

	private void EnableAllButton(bool enable)
	{
		foreach(Transform t in transform)
		{
			if(t.gameObject.activeSelf)
			{
				Button b = t.GetComponent<Button>();
				if(b!=null)	
				b.enabled = enable;
			}
		}
	}

	public override void EnableConditions(bool value)
	{
		foreach(GameObject go in _gobjs_conditions)
		{
						
			go.GetComponent<Button>().enabled = value;
		}
	}

	public override void EnableParams(bool value)
	{
		foreach(GameObject go in _gobjs_active)
		{
			go.GetComponent<Button>().enabled = value;
		}
	}
	
	
	private void UpdateGraphicCondition(string str_value_condition)
	{
		string match_name = "cmd_"+str_value_condition;
		foreach(GameObject go in _gobjs_conditions)
		{
			go.SetActive(match_name==go.name);
		}
	}

	public void StepConfig(PlacedState p_placed_state)
	{
		_placed_state = p_placed_state;
		StepConfig();
	}

	public void AddLogic(string str_value)
	{
		GB_ConditionType type = 	(GB_ConditionType)System.Enum.Parse(typeof(GB_ConditionType),str_value.ToUpper()); 
		// Choosing the same condition keeps the existing child logic, while it is still the active one.
		if(type == _selcted_condition && _logic_block_active != null)	return;

		// The previous condition's child is found by its logic name and destroyed, which Unity
		// completes at the end of the frame.
		if(_selcted_condition!=GB_ConditionType.NONE)
		{
			string pre_cond_logic_name = GetLogicName(_selcted_condition);
			Transform tr = transform.Find(pre_cond_logic_name);
			if(tr!=null)
			{
				Destroy(tr.gameObject);
			}
		}

		
		_selcted_condition = type;

		string cond_logic_name = GetLogicName(_selcted_condition); 
		string str_logic	   = GetFullNameLogic(_selcted_condition); 

		
		System.Type objectType=	System.Type.GetType(str_logic); 
		if(objectType==null)	return ;

		

		GameObject new_logic = new GameObject(cond_logic_name);

		new_logic.AddComponent(objectType);
		new_logic.transform.parent = transform;


		// When the new object holds more than one LogicBlock, the second one is used.
		LogicBlock[] lbs = new_logic.GetComponents<LogicBlock>();
		if(lbs.Length==1)
		{
			_logic_block_active = lbs[0];
		}
		else
		{
			_logic_block_active = lbs[1];
		}
	}

	private bool GetActiveSensor()
	{
		// While the empty placeholder shows, the sensor reads as off. Otherwise it is on only when
		// a visible state's name contains "active_on".
		if(_go_acive_empty.activeSelf){//no selected any btt
			return false;
		}
		foreach(GameObject go in _gobjs_active)
		{
			if(go.activeSelf && go.name.Contains("active_on"))return true;
		}
		return false;
	}

	public override void SetupLogicBlock()
	{


		// Sensors pass their on/off state and the timer passes its seconds. The child then becomes
		// the only argument to this object's LogicBlock.
		if(_selcted_condition==GB_ConditionType.PRESSION)
		{
	
			_logic_block_active.Setup(new object[]{GetActiveSensor()});
		}

		if(_selcted_condition==GB_ConditionType.IR1)
		{
			_logic_block_active.Setup(new object[]{GetActiveSensor()});
		}
		if(_selcted_condition==GB_ConditionType.IR2)
		{
			_logic_block_active.Setup(new object[]{GetActiveSensor()});
		}

		if(_selcted_condition==GB_ConditionType.TIMER)
		{
			
			_logic_block_active.Setup(new object[]{_f_timer});
		}
		LogicBlock lb = GetComponent<LogicBlock>();
		
		lb.Setup(new object[]{ _logic_block_active});
	}

	public override object[ ] GetParamsGraphicBlock()
	{
		// Puts the condition before the child's values, so a child returning one value yields
		// [condition, value], the layout LoadGraphicBlock reads back.
		object[] params_logic = _logic_block_active.GetParamsForGraphicBlock();
		object[] output =new object[params_logic.Length+1];
		output[0] = _selcted_condition;
		for(int i=0;i<params_logic.Length;i++)
		{
			output[i+1] = params_logic[i];
		}

		return output;

	}

	public override void LoadGraphicBlock(object[] vars)
	{

		CleanAll();
		_first_config_step = _parameters.Count;
		_actual_state = StateGraphicBlock.PLACED;
		GB_ConditionType condition = (GB_ConditionType)vars[0];

		

		SelectedTooltip("controller_"+condition.ToString().ToLower());

		// Sensor blocks read vars[1] as the on/off state. Timer blocks read it as seconds and send
		// them through WriteInput.
		if(condition != GB_ConditionType.TIMER)
		{
			bool b_active = (bool)vars[1];
			if(b_active)
			{
				SelectedTooltip("active_on");
			}
			else{
				SelectedTooltip("active_off");
			}
		}
		else
		{
			
			float timer = (float)vars[1];
			
			WriteInput(timer.ToString());
		}
		

	}

	public void HideExit()
	{
		if(_exit_link!=null)
		_exit_link.SetActive(false);
	}

	/// <summary>
	/// Disables the Block component and stops the image from receiving pointer raycasts.
	/// </summary>
	public void FixedBlock()
	{
		
		GetComponent<Block>().enabled = false;
		
			RawImage img = transform.GetComponent<RawImage>();
			img.raycastTarget = false;
		
	}
}
}
