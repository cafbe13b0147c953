/*
 * A two-finger pinch changes the canvas scaleFactor, which is clamped every frame to between 0.65
 * and 1.6 times the value read at Start. The static flags are shared by all instances so other
 * code can turn scrolling and zooming off; Start resets both to true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class PinchZoom : MonoBehaviour
	{
		public Canvas canvas;
		public float zoomSpeed;

		private ScrollRect scroll;

		private float scaleFactor;

		private static bool scrollEnabled, zoomEnabled;

        // Start is called before the first frame update
		private void Start()
		{
			scroll = GetComponent<ScrollRect>();
			scaleFactor = canvas.scaleFactor;

			scrollEnabled = true;
			zoomEnabled = true;
		}

		public static void ScrollEnabled(bool e)
		{
			scrollEnabled = e;
		}

		public static void ZoomEnabled(bool e)
		{
			zoomEnabled = e;
		}

        // Update is called once per frame
		private void Update()
		{
			scroll.enabled = scrollEnabled;

			if (Input.touchCount == 2 && scrollEnabled && zoomEnabled)
			{
				// Scrolling is switched off during a pinch so the two-finger drag does not also
				// pan the view.
				scroll.enabled = false;
				Touch t1 = Input.GetTouch(0);
				Touch t2 = Input.GetTouch(1);

				Vector2 prevTouchPos1 = t1.position - t1.deltaPosition;
				Vector2 prevTouchPos2 = t2.position - t2.deltaPosition;

				float prevMagnitude = (prevTouchPos1 - prevTouchPos2).magnitude;
				float currentMagnitude = (t1.position - t2.position).magnitude;

				// The difference is positive when the fingers move together, which shrinks the
				// scale. With zoomSpeed 0.01 on a 2048-wide screen, fingers closing by 10 px lower
				// the factor by 10*0.01*2 = 0.2.
				float difference = prevMagnitude - currentMagnitude;

				canvas.scaleFactor -= difference * zoomSpeed * Screen.width / 1024;
			}

			// The clamp runs every frame, so the limits also hold after any outside change to
			// scaleFactor.
			canvas.scaleFactor = Mathf.Clamp(canvas.scaleFactor, scaleFactor * 0.65f, scaleFactor * 1.6f);
		}
	}
}
