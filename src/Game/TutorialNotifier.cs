/*
 * On a pointer click, waits until the end of the current frame and then passes this component to
 * TutorialManager.OnPointerUp.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game
{
    public class TutorialNotifier : MonoBehaviour, IPointerClickHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            StartCoroutine(PointerUp());
        }

        IEnumerator PointerUp()
        {
            yield return new WaitForEndOfFrame();
            TutorialManager.OnPointerUp(this);
        }
    }
}
