/*
 * Keeps a static reference to the most recently awoken instance so the static openPopup can show
 * its panel from any script; Awake calls Close, so the panel starts hidden.
 */
using UnityEngine;

namespace Game
{
    public class GUI_PopUp : MonoBehaviour
    {
        public static GUI_PopUp s_current;

        public GameObject _panel_pop_up;

		private void Awake()
		{
            s_current = this;
            Close();
        }

		// Use this for initialization
		void Start () {

        }
	
        // Update is called once per frame
        void Update()
        {

        }

        public void Close()
        {
            _panel_pop_up.SetActive(false);
        }

        public static void openPopup()
        {
            s_current._panel_pop_up.SetActive(true);
        }
    }
}
