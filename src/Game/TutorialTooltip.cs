/*
 * Slides a single tooltip panel vertically on a timer, reached through static OpenTooltip and
 * CloseTooltip calls on the instance set in Awake, so an Awake must have run first. Opening while
 * shown or still moving starts the close slide and queues the text, which Update passes back to
 * Open once the timer update reports completion.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class TutorialTooltip : MonoBehaviour
    {
        private static TutorialTooltip instance;
        [Space(10)]
        public RectTransform bkg;
        public float time;
        private bool enter = false;
        private RectTransform rectTransform;
        private Text text;
        private Timer timer = new Timer();
        private string next = string.Empty;


        public static void OpenTooltip(string text)
        {
            instance.Open(text);
        }

        public static void CloseTooltip()
        {
            instance.Close();
        }

        void Open(string txt)
        {
            if (txt == null || txt.Length == 0)
            {
                return;
            }
            // Only the latest queued text is kept; a second call during the slide replaces it.
            if (enter || timer.running)
            {
                Close();
                next = txt;
                return;
            }
            timer.Start(time, Timer.Type.NORMAL);
            text.text = txt;
            enter = true;
        }

        void Close()
        {
            if (enter)
            {
                enter = false;
                timer.Start(time, Timer.Type.NORMAL);
            }
        }

        void Awake()
        {
            instance = this;
            rectTransform = GetComponent<RectTransform>();
            text = GetComponentInChildren<Text>();
        }

        // Update is called once per frame
        void Update()
        {
            if (timer.running)
            {
                if (timer.Update(-1f) && next.Length > 0)
                {
                    Open(next);
                    next = string.Empty;
                }
                // Position changes only while the timer runs. The x value is kept, and y moves
                // between 50 and minus the background height plus 20 (a 120-high background gives
                // -100): from 50 toward that value while entering, and back to 50 while leaving.
                Vector3 open = new Vector3(rectTransform.anchoredPosition.x, 50, 0);
                Vector3 closed = new Vector3(rectTransform.anchoredPosition.x, -bkg.rect.height + 20, 0);
                if (enter)
                {
                    rectTransform.anchoredPosition = Vector3.Lerp(open, closed, timer.progress);
                }
                else
                {
                    rectTransform.anchoredPosition = Vector3.Lerp(closed, open, timer.progress);
                }
            }
        }
    }
}
