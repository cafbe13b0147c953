/*
 * One row of the save and load list: it shows a file name, keeps its index in the list, and
 * reports that index to the owner through the select and cancel delegates that SetupLine stores.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class SaveLine : MonoBehaviour
    {
        public Text _text_name;
        public int _position_in_list;
        public ResponseSelectLine response_selcted;
        public CancelSelectLine response_cancel;

        public delegate void ResponseSelectLine(int n_line);
        public delegate void CancelSelectLine(int n_line);

        public void SetupLine(string name_file, int pos_file, ResponseSelectLine rsl, CancelSelectLine csl)
    	{
    		_text_name.text = name_file;
    		_position_in_list = pos_file;

    		response_selcted = rsl;
    		response_cancel = csl;
    	}

        /// <summary>
        /// Both forward only when a delegate is set, so a row not yet set up does nothing.
        /// </summary>
        public void SelectFile() { if (response_selcted != null) { response_selcted(_position_in_list); } }

        public void CancelFile() { if (response_cancel != null) { response_cancel(_position_in_list); } }

        public void PlayButtonSound()
        {
            TORDAZA.Sounds.PlayClip("Button");
        }

        public void PlayBackButton()
        {
            TORDAZA.Sounds.PlayClip("Cancel");
        }
    }
}
