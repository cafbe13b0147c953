/*
 * One row in a saved-file list; Setup writes the file name into its label.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Game
{
    public class LoadLinePopup : MonoBehaviour
    {
        public Text _txt_name_file;

        public void Setup(string name)
        {
            _txt_name_file.text = name;
        }

        public void DeleteSaveFile()
        {
        }

    } // class
} // namespace 
