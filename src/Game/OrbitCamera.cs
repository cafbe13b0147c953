/*
 * Orbits the camera around a Focus transform with one-finger drags and zooms along its view
 * direction with two-finger pinches, reading input through INPUT. Start records the focus
 * position, and Init uses that stored value to derive distance limits, move Focus in front of the
 * camera, store the orbit radius and enable the component. Update turns a drag into yaw about
 * world up and pitch about the camera's right axis, then places the camera at that radius from
 * Focus.
 */
using UnityEngine;

namespace Game
{
	public class OrbitCamera : MonoBehaviour
	{
		public Transform Focus;
		public float Sensibility = 0.01f;
		public float ZoomSensibility = 0.1f;

		private bool isRotating;
		private float radius;
		private float minDistance = 1f;
		private float maxDistance = 10f;
		private Vector3 originFocus;

		private void Start ()
		{
			originFocus = Focus.position;
		}

		public void Init ()
		{
			float radius = (transform.position - originFocus).magnitude;
			// Example: a starting distance of 6 gives limits of 4 and 15.
			minDistance = (radius) / 1.5f;
			maxDistance = (radius) * 2.5f;

			Focus.position = transform.forward * radius + transform.position;
			// When the camera's local z angle is above 179 degrees, Vector3.down is passed to
			// LookAt as the up hint.
			transform.LookAt (Focus, transform.localEulerAngles.z > 179f ? Vector3.down : Vector3.up);
			this.radius = (transform.position - Focus.position).magnitude;
			enabled = true;
			isRotating = false;
		}

		static public float FixComponentRotationCamera (float x, float toX)
		{
			// Shifts toX by 360 toward x when the two are 180 or more degrees apart; example: x =
			// 350 and toX = 10 give 370.
			float d = Mathf.Abs (x - toX);
			if (d >= 180f)
			{
				if (x > toX)
				{
					toX += 360;
				}
				else
				{
					toX -= 360;
				}
			}

			return toX;
		}

		static public Vector3 FixVector3RotationCamera (Vector3 v, Vector3 toV)
		{
			Vector3 toU;
			toU.x = FixComponentRotationCamera (v.x, toV.x);
			toU.y = FixComponentRotationCamera (v.y, toV.y);
			toU.z = FixComponentRotationCamera (v.z, toV.z);

			return toU;
		}

		private void Update ()
		{
			if (INPUT.GetTouchDown ())
			{
				isRotating = true;
			}
			if (INPUT.GetTouchUp ())
			{
				isRotating = false;
			}

			if (isRotating && INPUT.TouchCount () == 1)
			{
				float x = INPUT.GetDragValue ().x * Sensibility;
				float y = INPUT.GetDragValue ().y * Sensibility;

				Quaternion rot = Quaternion.AngleAxis (-y, transform.right) * Quaternion.AngleAxis (x, Vector3.up);
				Vector3 point = rot * transform.forward;
				point.Normalize ();

				Vector3 pole = Vector3.up * radius;
				Vector3 offset = -point * radius;
				// offset is the camera position relative to Focus with y mirrored upward, so the
				// check rejects moves that would bring the camera within about 1.41 units of the
				// pole above or below Focus.
				offset.y = Mathf.Abs (offset.y);

				if ((offset - pole).sqrMagnitude > 2f)
				{
					transform.position = Focus.position - point * radius;
					transform.LookAt (Focus, transform.localEulerAngles.z > 179f ? Vector3.down : Vector3.up);
				}
			}

			if (INPUT.GetPinchValue () != 0f && INPUT.TouchCount () == 2)
			{
				Zoom (INPUT.GetPinchValue () - 1);
			}
		}

		private void Zoom (float amount)
		{
			// The amount is the pinch value minus 1; with ZoomSensibility 0.1, a pinch of 1.02
			// shrinks the radius by 0.2, and the result is then clamped to the Init limits.
			radius += amount * -100 * ZoomSensibility;
			if (radius < minDistance)
			{
				radius = minDistance;
			}
			if (radius > maxDistance)
			{
				radius = maxDistance;
			}

			transform.position = Focus.position - transform.forward * radius;
		}
	}
}
