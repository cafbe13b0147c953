/*
 * Lets the user draw an axis-aligned line between two rects listed in _all_position. A touch down
 * on one rect sets both ends and starts drawing. Moving over another rect moves the end, and
 * release keeps the line unless both ends are the same rect. Pressing A destroys only the line
 * still referenced in line.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.UI;

namespace Game
{
	public class RectLine : MonoBehaviour 
	{
		public GameObject[] 	_all_position;
		public Transform		_parent_line;

		private GameObject 		line;
		private RectTransform 	_a, _b;
		private bool 			_b_draw;

		// Use this for initialization
		void Start () 
		{
			line = null;
			_b_draw = false;
		}
		
		// Update is called once per frame
		void Update () 
		{
			// After a release, line is set to null, so a kept line can no longer be removed with
			// A.
			if(Input.GetKeyDown(KeyCode.A) && line != null)
			{
				Destroy(line);
				return;
			}

			if(_b_draw)
			{
				/// abbiamo toccato esattamente un rettangolo e possiamo disegnare la linea
				/// 
				RectTransform _rtouch = GetTouch_RT();

				if(_rtouch != null)
				{
					// The end moves only while the pointer is over a tracked rect; elsewhere the
					// line keeps its last end.
					_b = _rtouch;

					DrawLine();
				}
			}

			if(INPUT.GetTouchDown() && !_b_draw)
			{
				RectTransform _rtouch = GetTouch_RT();

				if(_rtouch != null)
				{
					_a = _b = _rtouch; /// per sicurezza

					DrawLine();

					_b_draw = true;
				}
			}

			if(INPUT.GetTouchUp() && _b_draw)
			{
				// Releasing on the start rect discards the zero-length line.
				if(_a == _b)
				{
					Destroy(line);
				}

				line = null;
				_b_draw = false;
			}
		}

		private void DrawLine()
		{
			if(line == null)
			{
				line = Instantiate(Resources.Load("line_rect", typeof(GameObject))) as GameObject;

				line.transform.SetParent(_parent_line);
				line.transform.localScale = Vector3.one;
			}

			// The line is anchored at _a and moved to _b when _b lies below or to the left, so its
			// size is always measured from the lower or left end.
			line.transform.localPosition = _a.localPosition;

			RectTransform rtline = line.transform.GetComponent<RectTransform>();

			Vector2 sizeDelta = rtline.sizeDelta;
			// The thickness is fixed at 6 units; the length is the distance along the shared axis.
			float _length_line = 6;

			if(_b.localPosition.x == _a.localPosition.x)
			{
				sizeDelta = new Vector2(_length_line, Mathf.Abs(_b.localPosition.y - _a.localPosition.y));

				/// scelta del punto
				/// 
				if(_b.localPosition.y < _a.localPosition.y)
				{
					line.transform.localPosition = _b.localPosition;
				}
			}
			else if(_b.localPosition.y == _a.localPosition.y)
			{
				sizeDelta = new Vector2(Mathf.Abs(_b.localPosition.x - _a.localPosition.x), _length_line);

				/// scelta del punto
				/// 
				if(_b.localPosition.x < _a.localPosition.x)
				{
					line.transform.localPosition = _b.localPosition;
				}
			}
			else
			{
				// For a diagonal pair the previous sizeDelta is kept unchanged.
				Debug.Log("DIAGONALE");
			}

			rtline.sizeDelta = sizeDelta;
		}

		private RectTransform GetTouch_RT()
		{
			GraphicRaycaster r = GetComponent<GraphicRaycaster>();
			PointerEventData m = new PointerEventData(null);
			// The pointer position comes from Input.mousePosition, and the first raycast hit that
			// belongs to _all_position wins.
			m.position = Input.mousePosition;

			List<RaycastResult> resultados = new List<RaycastResult>();

			r.Raycast(m, resultados);

			for (int i = 0; i < resultados.Count; i++)
			{
				GameObject go = resultados[i].gameObject;

				if (_all_position.Contains(go))
				{
					Debug.Log("--> " + i + ") " + go.name);

					return go.transform.GetComponent<RectTransform>();
				}
			}

			return null;
		}
	}
}
