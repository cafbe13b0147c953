/*
 * Reports a click on its object to TutorialRuntime.PointerUpCallback, which removes the highlight,
 * destroys this component and advances the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game;

namespace Tutorial {
    public class TutorialListener : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            TutorialRuntime.instance.PointerUpCallback(this);
        }

        private void Start() {
        }

        // Update is called once per frame
        void Update () {
        }
    }
}
