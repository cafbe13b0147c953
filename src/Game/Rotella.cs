/*
 * Spins three transforms each frame at a rate scaled by frame time: the first two turn about the
 * back axis and the third turns the opposite way, about forward.
 */
using UnityEngine;

namespace Game {
    public class Rotella : MonoBehaviour {

	[Space(10)]
        public Transform rotella;
        public Transform maschera;
        public Transform top;
        /// <summary>
        /// Degrees per second, since it is multiplied by Time.deltaTime.
        /// </summary>
        float speed = 90;

        void Update() {
            rotella.transform.rotation *= Quaternion.AngleAxis(Time.deltaTime * speed, Vector3.back);
	    maschera.transform.rotation *= Quaternion.AngleAxis(Time.deltaTime * speed, Vector3.back);
	    top.transform.rotation *= Quaternion.AngleAxis(Time.deltaTime * speed, Vector3.forward);
        }
    }
}
