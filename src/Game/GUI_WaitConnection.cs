/*
 * Switches a connection-wait panel between three exclusive states: waiting shows the image,
 * complete shows the success text and failed shows the fail text. Each call sets all three
 * objects.
 */
using UnityEngine;

namespace Game {
    public class GUI_WaitConnection : MonoBehaviour {
        [SerializeField]
        private GameObject image, successText, failText;

        public void SetWaiting() {
            image.SetActive(true);
            successText.SetActive(false);
            failText.SetActive(false);
        }

        public void SetConnectionComplete() {
            image.SetActive(false);
            successText.SetActive(true);
            failText.SetActive(false);
        }

        public void SetConnectionFailed() {
            image.SetActive(false);
            successText.SetActive(false);
            failText.SetActive(true);
        }
    }
} // namespace Game
