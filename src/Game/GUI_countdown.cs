/*
 * A countdown panel reached through the static s_current, which Awake sets before hiding the
 * panel. StartCD starts timer_total with 10 and shows the panel. While the panel is active, Update
 * writes the progress scaled by ten and fires the animator's "close" trigger when the timer's
 * Update returns true. StopCD hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class GUI_countdown : MonoBehaviour
    {
        public static GUI_countdown s_current;

        public Animator _anim;
        public Text       _tx_num;

        Timer timer_total;


        void Awake()
        {           
            s_current = this;
            EndCloseAnim();
        }

        public static void StartCD()
        {
            s_current.ActiveCountDown();
        }

        public static void StopCD()
        {
            s_current.EndCloseAnim();
        }

        public void ActiveCountDown() 
        {
            // The Timer is created on the first start and reused afterward.
            if (timer_total == null)
                timer_total = new Timer();

            timer_total.Start(10, Timer.Type.NORMAL);

            gameObject.SetActive(true);        
        }

        public void EndCloseAnim()
        {        
            gameObject.SetActive(false);
        }


        // Update is called once per frame
        void Update()
        {
            if (timer_total.Update()) 
            {            
                _anim.SetTrigger("close");
            }

            if (timer_total.running && _tx_num != null) 
            {            
                // Progress is scaled by ten and truncated, so 0.73 shows "7".
                _tx_num.text = ((int)(timer_total.progress * 10)).ToString();
            }
        }
    }
}
