/*
 * Marks a scene object as a tutorial subject. EnableTO activates it, can assign an id, and polls
 * every 0.05 s until the runtime registers it. Registration links the object to the next block of
 * action steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Game;

namespace Tutorial {
    public class TutorialObject : MonoBehaviour
    {
        public bool registered = false;
        public string id;

        private void Start() {
        }

        public void EnableTO(bool genId = true)
        {
            gameObject.SetActive(true);
            enabled = true;
            if (genId) GenerateId();
            StartCoroutine(RegistrationCoroutine());
        }

        IEnumerator RegistrationCoroutine()
        {
            // Retries every 0.05 s. Registration waits for a tutorial to be loaded, since
            // AssignStepsID reads currentTutorial.
            while (!registered)
            {
                if (TutorialRuntime.CheckIsTutorial(id)) RequestRegistration();
                yield return new WaitForSeconds(0.05f);
            }
        }

        private void RequestRegistration()
        {
            TutorialRuntime.RegisterObject(id, this);
        }

        private void GenerateId()
        {
            // The id is the registration count so far, e.g. "3" after three registrations; the
            // count grows only when the runtime registers an object, not here.
            id = string.Empty + TutorialRuntime.RegisterCount;
        }
           
    }
}
