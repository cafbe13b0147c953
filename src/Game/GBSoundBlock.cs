/*
 * An action block that plays a sound chosen by id and shows its short name from SoundCollector.
 * SetupLogicBlock passes the LogicBlock the id and whether the active command is the looping
 * variant. Loading restores both values and switches the parameter buttons to match before setting
 * up the logic.
 */
using UnityEngine;
using UnityEngine.UI;
using Tutorial;

namespace Game
{
    public class GBSoundBlock : GBActionBlock
    {
        public Text _txt_name_sound;


        RobotSoundType _robot_sound_type;

        public override void SetId(int id)
        {
            _id_block = id;
            _txt_name_sound.text = SoundCollector.singleton().getShortNamebyID(id);
            _txt_name_sound.gameObject.SetActive(true);
        }

        public override void SetupLogicBlock() 
        {
            LogicBlock logic_block = this.transform.GetComponent<LogicBlock>();

            if (logic_block == null)
                return;

            // The loop flag is true when the active command's name contains "playsound_loop".
            string str_command = GetActiveParam(ph_params1, gobjs_params1);

            logic_block.Setup(new object[] 
                { 
                    _id_block,     //suoni
                    str_command.Contains("playsound_loop")  //loop or not command
                });
        }

        public override object[] GetParamsGraphicBlock()
        {
            return GetComponent<LogicBlock>().GetParamsForGraphicBlock();
        }

        public override void LoadGraphicBlock(object[] vars)
        {
            _first_config_step = _parameters.Count;
            this._actual_state = StateGraphicBlock.PLACED;

            // Expects vars[0] as the int id and vars[1] as the bool loop flag, matching the order
            // used by Setup.
            int val_sound = (int)vars[0];
            SetId(val_sound);


            bool command_loop = (bool)vars[1];

            ph_params1.SetActive(false); //devo togliere il select
            // Depending on the flag, either the loop buttons or the non-loop buttons stay visible.
            foreach (GameObject o in gobjs_params1) {               
                if (o.name.Contains("playsound_loop"))
                    o.SetActive(command_loop);
                else
                    o.SetActive(!command_loop);
            }
            SetupLogicBlock();
        }
    }
}
