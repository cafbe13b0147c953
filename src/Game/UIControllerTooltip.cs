/*
 * Tooltip button handlers whose Start makes three buttons interactable only when the selected
 * robot description has the matching flags. With no selected description, the buttons keep their
 * scene settings.
 */
using UnityEngine;
using UnityEngine.UI;
using TORDAZA;
using UnityEngine.EventSystems;

namespace Game
{
    public class UIControllerTooltip : UIButtomTooltip
    {

        public Button _ir1;
        public Button _ir2;
        public Button _pression;

        void Start() {
            RobotDescription rd = PlayerRobot.selected_robot_decription;
            if(rd!=null){
                _ir1.interactable = rd._ir_0;
                _ir2.interactable = rd._ir_1;
                _pression.interactable = rd._pression;
            }
        }
    }
}
