/*
 * Slides tooltip panels in and out, and registers every instance found under a Canvas in a shared
 * static list sorted by anchored y. Open loads a TooltipInfo prefab from Resources and hands its
 * text and sprite to the first piece that is not showing and accepts them. A static animated flag
 * is shared by all pieces: while any slide runs, a request waits in that piece's single pending
 * slot, and LateUpdate starts it once no animation is running. Close reverses each shown piece
 * from its current progress and drops pending requests on the others.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Game
{
	public class TooltipPiece : MonoBehaviour
	{
		private static List<TooltipPiece> tooltip = new List<TooltipPiece> ();
		private static bool animated;
		public Text description;
		public Image piece;
		public RectTransform bkg;

		private RectTransform rectTransform;
		private bool enter;
		private Timer timer = new Timer ();
		private float nextTime = -1;
		private string nextDescription;
		private Sprite nextSprite;
		private Rect maxSizeImage = new Rect ();
		private Canvas canvas;

		private void FindCanvas ()
		{
			Transform t = transform;
			while (canvas == null)
			{
				canvas = t.GetComponent<Canvas> ();
				if (t.parent == null)
				{
					return;
				}
				t = t.parent;
			}
		}

		private void Start ()
		{
			FindCanvas ();
			if (canvas == null)
			{
				return;
			}

			tooltip.Add (this);

			rectTransform = GetComponent<RectTransform> ();
			rectTransform.anchoredPosition = new Vector3 (30, rectTransform.anchoredPosition.y, 0);
			tooltip.Sort (SortTooltip);

			RectTransform pieceRT = piece.GetComponent<RectTransform> ();
			maxSizeImage.Set (0, 0, pieceRT.rect.width, pieceRT.rect.height);
		}

		private int SortTooltip (TooltipPiece tp1, TooltipPiece tp2)
		{
			// Higher y sorts first; the difference is cast to int, so pieces less than one unit
			// apart compare as equal.
			return (int)(tp2.rectTransform.anchoredPosition.y - tp1.rectTransform.anchoredPosition.y);
		}

		private void OnDestroy ()
		{
			tooltip.Remove (this);
		}

		private bool open (string info, Sprite sprite, float time = 2.0f)
		{
			if (animated)
			{
				if (nextTime > 0.0f)
				{
					// Returns false when this piece already holds a pending request, so Open tries
					// the next piece.
					return false;
				}

				nextDescription = info;
				nextTime = time;
				nextSprite = sprite;
				return true;
			}

			openReal (info, sprite, time);

			return true;
		}

		private void openReal (string info, Sprite sprite, float time = 2.0f)
		{
			description.text = info;
			SetImage (sprite);
			timer.Start (time, Timer.Type.NORMAL);
			enter = animated = true;
		}

		private void SetImage (Sprite sprite)
		{
			piece.sprite = sprite;
			if (sprite == null)
			{
				piece.enabled = false;
				return;
			}

			piece.enabled = true;
			piece.SetNativeSize ();

			// Wide sprites are fitted by width and tall ones by height, each capped at the size
			// piece had in Start and at 1.5 times the sprite; example: a 200 by 100 sprite with a
			// 150-wide slot gives 150 by 75.
			float fRadio = sprite.rect.width / sprite.rect.height;
			Vector2 imgSize = Vector2.zero;

			if (fRadio > 1.0f)
			{
				float fSizeX = Mathf.Clamp (maxSizeImage.width, 0, sprite.rect.width * 1.5f);
				imgSize = new Vector2 (fSizeX, fSizeX / fRadio);
			}
			else
			{
				float fSizeY = Mathf.Clamp (maxSizeImage.height, 0, sprite.rect.height * 1.5f);
				imgSize = new Vector2 (fSizeY * fRadio, fSizeY);
			}

			piece.GetComponent<RectTransform> ().sizeDelta = imgSize;
		}

		private void close ()
		{
			if (!enter)
			{
				nextTime = -1;
			}
			else
			{
				// The timer is restarted with progress set to 1 - t and enter cleared, so Update's
				// lerp runs the other way from the panel's current position.
				float t = timer.progress;
				timer.Start (timer.duration, Timer.Type.NORMAL);
				timer.progress = 1 - t;
				enter = false;
				animated = true;
			}
		}

		private void Update ()
		{
			if (timer.running)
			{
				animated = true;
				if (timer.Update ())
				{
					animated = false;
				}

				// posIn sits at x = 50 and posOut one background width to the left plus 10; enter
				// decides which end the lerp starts from.
				Vector3 posIn = new Vector3 (50, rectTransform.anchoredPosition.y, 0);
				Vector3 posOut = new Vector3 (-bkg.rect.width + 10, rectTransform.anchoredPosition.y, 0);
				if (enter)
				{
					rectTransform.anchoredPosition = Vector3.Lerp (posIn, posOut, timer.progress);
				}
				else
				{
					rectTransform.anchoredPosition = Vector3.Lerp (posOut, posIn, timer.progress);
				}
			}
		}

		private void LateUpdate ()
		{
			if (!enter)
			{
				if (nextTime > 0.0f)
				{
					if (!animated)
					{
						openReal (nextDescription, nextSprite, nextTime);
						nextTime = -1;
					}
				}
			}
		}

		public static void Open (string name, PART.MaterialType material, float time = 0.5f)
		{
			GameObject prefab = Resources.Load ("TooltipPrefab/" + name) as GameObject;
			if (prefab == null)
			{
				return;
			}

			TooltipInfo info = prefab.GetComponent<TooltipInfo> ();
			Sprite sprite = info.getSprite (material);
			if (sprite == null)
			{
				return;
			}
			foreach (TooltipPiece t in tooltip)
			{
				// Pieces are tried in sorted order, and those already showing are skipped.
				if (t.enter == false && t.open (info.info, sprite, time))
				{
					break;
				}
			}
		}

		public static void Close ()
		{
			foreach (TooltipPiece t in tooltip)
			{
				t.close ();
			}
		}
	}
}
