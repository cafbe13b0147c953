/*
 * Keeps a private list of line GameObjects and a private drawLine that tests whether two rects
 * differ in local x.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class SquareLine
	{
		private List<GameObject> lines = new List<GameObject>();

		private void drawLine(RectTransform a, RectTransform b)
		{
			if(a.localPosition.x != b.localPosition.x)
			{
			}
		}
	}
}
