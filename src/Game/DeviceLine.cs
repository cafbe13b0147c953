/*
 * One device row in the BLE list. SetupLine stores the label, the row's index and a callback, and
 * SelectDevice calls that callback with the index.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;

namespace Game
{
    public class DeviceLine : MonoBehaviour
    {
        public Text _text_name;
        public int _position_in_list;
        public GameObject bt_icon;

        public delegate void ResponseSelectLine(int n_line);
        public ResponseSelectLine response_selected;

        public void SetupLine(string name_file, int pos_file, ResponseSelectLine rsl, bool connected)
        {
            _text_name.text = name_file;
            _position_in_list = pos_file;
            response_selected = rsl;
            // Only switches the icon on; otherwise the icon keeps the prefab's own state.
            if (connected)
            {
                bt_icon.SetActive(true);
            }
        }

        public void SelectDevice()
        {

            if (response_selected != null)
            {
                response_selected(_position_in_list);
            }
        }

        public void PlayButtonSound() {

        }

        public void PlayBackButton() {

        }

    } // class
} // namespace 
