/*
 * Sets how many exits a demux block has. A "nexit_n" choice from the tooltip, or a saved count
 * from LoadGraphicBlock, goes through SetNumberExit. That method shows the count on the label and
 * has ActivateExit show the matching input slots, while _n_input_active keeps the count for
 * saving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Game{
public class GBDemuxBlock:GraphicBlock
{
	public GameObject[] _gobjs_controller;

	public GameObject[] _inputs;
	
	public GameObject _cmd_input;
	public Text _txt_input;
	private int _n_input_active;


	public GBDemuxBlock()
	{
	}

	public override void ChangeState(StateGraphicBlock state)
	{
		switch(state)
		{
			case StateGraphicBlock.PLACEHOLDER:

				_first_config_step=0;
				break;

			case StateGraphicBlock.CONFIG:
				StepConfig(-1);
				break;
			
		}

		base.ChangeState(state);
		
	}

	public override void OpenTooltip(GameObject go, GameObject reference)
	{
		if (BlockGrid.instance.deleting) return;
		UITooltip.Show(reference, SelectedTooltip, go);
		ActivateButton(false);
	}

	public override void SelectedTooltip(string str_condition)
	{
		if(str_condition == null)
		{
			ActivateButton(true);
			return;
		}

		
		string[] ar = str_condition.Split('_');

		if(ar.Length<2)
		{
			return;
		}




		string str_type = ar[0];
		string str_value = ar[1];

		if(str_type == "nexit")
		{
			// int.Parse throws when the text after "nexit_" is not a whole number.
			int num_exit = int.Parse(str_value);
			SetNumberExit(num_exit);
			SetState(StateGraphicBlock.PLACED);

			ActivateButton(true);
		}
	}

	


	private void SetNumberExit(int n = -1)
	{
		_cmd_input.SetActive(true);

		// Counts below 2 blank the label and leave the slots as they are.
		if(n<2)
		{
			_txt_input.text = " ";
			return;
		}

		string label_text = n.ToString();
		
		_txt_input.text = label_text;

		ActivateExit(n);
	}

	private void ActivateExit(int n = 2,bool only_logic = false)
	{

		if(n==0)
		{
			foreach(GameObject go in _inputs)
			{
				go.SetActive(false);
			}
			return;
		}
		
		// Changing the count removes the block's links. _n_input_active starts at 0, so the first
		// count set removes them too.
		if(_n_input_active!=n)
		{
			GetComponent<Block>().DeleteLinks(LinkType.BOTH,true,true);
			
		}
		_n_input_active = n;
		foreach(GameObject go in _inputs)
		{
			go.SetActive(false);
		}
		List<int> pos_arr = new List<int>();
		// Two exits use slots 0 and 2, three use slots 0, 1 and 2, and any other count shows no
		// slot.
		if(n==2)
		{
			pos_arr.Add(0);
			pos_arr.Add(2);
			
		}
		else if(n==3)
		{
			pos_arr.Add(0);
			pos_arr.Add(1);
			pos_arr.Add(2);
		}

		Debug.Log("ActivateExit "+n);

		for(int i = 0; i<pos_arr.Count; i++)
		{
			int pos = pos_arr[i];
			Debug.Log(" AE "+pos + " __ "+_inputs.Length);
			Image img = _inputs[pos].GetComponent<Image>();
			_inputs[pos].SetActive(true);
			// With only_logic set, the slot stays active but its image is hidden.
			if(only_logic)
			{
				if(img!=null)img.enabled = false;
			}else
			{
				if(img!=null)img.enabled = true;
			}
		}
		

	}

	private void ActivateButton(bool active)
	{
		// Only changed while the count button is visible.
		if(_cmd_input.activeSelf)
		_cmd_input.GetComponent<Button>().enabled = active;
	}

	public override void EnableParams(bool value)
	{
		_cmd_input.GetComponent<Button>().enabled = value;
	}

	public override object[ ] GetParamsGraphicBlock()
	{
		object[] output =new object[1];
		output[0] = _n_input_active;

		return output;

	}

	public override void LoadGraphicBlock(object[ ] vars)
	{
		StepConfig(0);

		// Restores the count saved by GetParamsGraphicBlock.
		int n_inputs =(int)vars[0];
		SetNumberExit(n_inputs);
		
		ActivateButton(true);

	}

	

}
}
