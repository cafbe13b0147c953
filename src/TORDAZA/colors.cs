/*
 * Static Color fields form a table of named colors, each built with the three-argument
 * constructor, so every alpha is 1. Extension methods format colors as hex strings and copy chosen
 * channels from one color to another. Selected and SelectiveSet work as a pair: Selected writes -1
 * into unwanted channels as a skip marker, and SelectiveSet copies only channels that are zero or
 * above. The From methods build a color from a vector or from one or two floats.
 */
using UnityEngine;

namespace TORDAZA {
	public static class Colors {
		/// <summary>
		/// Channels are given to two decimals, so they only approximate 8-bit values; for example
		/// .94 times 255 is 239.7. The fields are plain static, not readonly, so an assignment
		/// anywhere changes the color every later reader gets.
		/// </summary>
		public static Color cAliceBlue	  = new Color (.94f, .97f,  1f  );
		public static Color cAntiqueWhite = new Color (.98f, .92f,  .84f);
		/// <summary>
		/// cAqua holds the same values (0, 1, 1) as cCyan.
		/// </summary>
		public static Color cAqua 		  = new Color (0f, 1f, 	   1f  );
		public static Color cAquamarine   = new Color (.5f, 1f,    .83f );
		public static Color cAzure		  = new Color (.94f, 1f, 1f);
		public static Color cBeige 		  = new Color (.96f, .96f, .86f);
		public static Color cBisque 	  = new Color (1f, 	 .89f, .77f);
		/// <summary>
		/// cBlack (0, 0, 0) and cWhite (1, 1, 1) are the channel extremes, and every other entry
		/// lies between them.
		/// </summary>
		public static Color cBlack 		  = new Color (0f, 	 0f,   0f);
		public static Color cBlanchedAlmond = new Color (1f, .92f, .8f);
		/// <summary>
		/// cBlue is full blue; cNavy (.5), cDarkBlue (.55) and cMediumBlue (.8) are weaker versions
		/// of the same channel.
		/// </summary>
		public static Color cBlue 		  = new Color (0f, 0f, 1f);
		public static Color cBlueViolet   = new Color (.54f,.17f, .89f);
		public static Color cBrown 		  = new Color (.65f,.16f, .16f);
		public static Color cBurlyWood 	  = new Color (.87f,.72f, .53f);
		public static Color cCadetBlue 	  = new Color (.37f,.62f, .63f);
		public static Color cChartreuse	  = new Color (.5f, 1f,   0f);
		public static Color cChocolate	  = new Color (.82f,.41f, .12f);
		public static Color cCoral 		  = new Color (1f,  .5f,  .31f);
		public static Color cCornflowerBlue = new Color ( .39f,.58f, .93f );
		public static Color cCornsilk	  = new Color (1f, .97f,  .86f );
		public static Color cCrimson 	  = new Color (.86f, .08f, .24f );
		public static Color cCyan 		  = new Color (0f, 1f, 1f);
		public static Color cDarkBlue	  = new Color (0f, 0f,  .55f );
		public static Color cDarkCyan	  = new Color (0f, .55f,.55f );
		public static Color cDarkGoldenRod = new Color (.72f,.53f, .04f );
		/// <summary>
		/// cDarkGray at .66 is lighter than cGray at .5, so these names do not order brightness;
		/// cDimGray at .41 is darker than both.
		/// </summary>
		public static Color cDarkGray	  = new Color (.66f,.66f, .66f );
		public static Color cDarkGreen	  = new Color (0f, .39f,  0f );
		public static Color cDarkKhaki	  = new Color (.74f,.72f, .42f );
		public static Color cDarkMagenta  = new Color (.55f, 0f,  .55f);
		public static Color cDarkOliveGreen  = new Color (.33f,.42f,.18f );
		public static Color cDarkOrange	  = new Color (1f, .55f,  0f);
		public static Color cDarkOrchid	  = new Color (.6f, .2f,  .8f);
		public static Color cDarkRed	  = new Color (.55f, 0f,  0f);
		public static Color cDarkSalmon   = new Color (.91f,.59f, .48f );
		public static Color cDarkSeaGreen = new Color (.56f,.74f, .56f );
		public static Color cDarkSlateBlue = new Color (.28f,.24f,.55f );
		public static Color cDarkSlateGray = new Color (.18f,.31f,.31f );
		public static Color cDarkTurquoise = new Color (0f, .81f, .82f );
		public static Color cDarkViolet   = new Color (.58f, 0f, .83f  );
		public static Color cDeepPink	  = new Color (1f, .08f, .58f  );
		public static Color cDeepSkyBlue  = new Color (0f, .75f, 1f  );
		public static Color cDimGray	  = new Color (.41f,.41f, .41f  );
		public static Color cDodgerBlue	  = new Color (.12f,.56f, 1f  );
		public static Color cFireBrick	  = new Color (.7f,.13f, .13f  );
		public static Color cFloralWhite  = new Color (1f, .98f, .94f );
		public static Color cForestGreen  = new Color (.13f,.55f, .13f );
		public static Color cFuchsia 	  = new Color (1f, 0f, 1f);
		/// <summary>
		/// Among the neutral grays, cSilver (.75), cLightGray (.83), cGainsboro (.86) and
		/// cWhiteSmoke (.96) step up toward cWhite.
		/// </summary>
		public static Color cGainsboro	  = new Color (.86f,.86f, .86f );
		public static Color cGhostWhite	  = new Color (.97f, .97f, 1f);
		public static Color cGold 		  = new Color (1f, .84f, 0f);
		public static Color cGoldenRod	  = new Color (.85f,.65f, .13f );
		public static Color cGray 		  = new Color (.5f, .5f, .5f);
		/// <summary>
		/// cGreen reaches only .5 on the green channel; full green at 1 is cLime.
		/// </summary>
		public static Color cGreen 		  = new Color (0f, .5f, 0f);
		public static Color cGreenYellow  = new Color (.68f, 1f, .18f);
		public static Color cHoneyDew 	  = new Color (.94f, 1f, .94f);
		public static Color cHotPink 	  = new Color (1f, .41f,  .71f);
		public static Color cIndianRed	  = new Color (.8f,.36f, .36f);
		public static Color cIndigo 	  = new Color (.29f, 0f, .51f);
		public static Color cIvory		  = new Color (1f, 1f, .94f);
		public static Color cKhaki 		  = new Color (.94f,.9f, .55f);
		public static Color cLavender	  = new Color (.9f,.9f, .98f);
		public static Color cLavenderBlush = new Color (1f,.94f, .96f );
		/// <summary>
		/// cLawnGreen stops at .99 green, so it is not a pure channel value.
		/// </summary>
		public static Color cLawnGreen	  = new Color (.49f,.99f, 0f);
		public static Color cLemonChiffon = new Color (1f, .98f,  .8f );
		public static Color cLightBlue 	  = new Color (.68f,.85f, .9f);
		public static Color cLightCoral   = new Color (.94f,.5f, .5f);
		public static Color cLightCyan 	  = new Color (.88f, 1f, 1f);
		public static Color cLightGoldenRodYellow = new Color (.98f,.98f, .82f );
		public static Color cLightGray	  = new Color (.83f,.83f, .83f );
		public static Color cLightGreen	  = new Color (.56f,.93f, .56f );
		public static Color cLightPink	  = new Color (1f,.71f, .76f );
		public static Color cLightSalmon  = new Color (1f,.63f, .48f );
		public static Color cLightSeaGreen = new Color (.13f,.7f, .67f );
		public static Color cLightSkyBlue = new Color (.53f,.81f, .98f );
		public static Color cLightSlateGray = new Color (.47f,.53f,.6f );
		public static Color cLightSteelBlue = new Color (.69f,.77f,.87f );
		public static Color cLightYellow  = new Color (1f, 1f, .88f );
		public static Color cLime 		  = new Color (0f, 1f, 0f);
		/// <summary>
		/// cLimeGreen (.2, .8, .2) mixes in red and blue, unlike the pure cLime above it.
		/// </summary>
		public static Color cLimeGreen 	  = new Color (.2f,.8f, .2f);
		public static Color cLinen		  = new Color (.98f, .94f, .9f);
		/// <summary>
		/// cMagenta holds the same values (1, 0, 1) as cFuchsia.
		/// </summary>
		public static Color cMagenta 	  = new Color ( 1f, 0f, 1f);
		/// <summary>
		/// cMaroon is half-strength red (.5, 0, 0); full red at 1 is cRed.
		/// </summary>
		public static Color cMaroon 	  = new Color (.5f,  0f, 0f);
		public static Color cMediumAquaMarine = new Color (.4f,.8f, .67f );
		public static Color cMediumBlue   = new Color (0f, 0f, .8f );
		public static Color cMediumOrchid = new Color (.73f,.33f, .83f );
		public static Color cMediumPurple = new Color (.58f,.44f, .86f );
		public static Color cMediumSeaGreen = new Color (.24f,.7f, .44f );
		public static Color cMediumSlateBlue = new Color (.48f,.41f,.93f );
		public static Color cMediumSpringGreen = new Color (0f, .98f, .6f );
		public static Color cMediumTurquoise = new Color (.28f,.82f, .8f );
		public static Color cMediumVioletRed = new Color (.78f, .08f,.52f );
		public static Color cMidnightBlue = new Color (.1f,.1f, .44f );
		public static Color cMintCream	  = new Color (.96f, 1f, .98f );
		public static Color cMistyRose	  = new Color (1f,.89f, .88f );
		public static Color cMoccasin 	  = new Color (1f,.89f, .71f );
		public static Color cNavajoWhite  = new Color (1f,.87f, .68f );
		public static Color cNavy 		  = new Color (0f, 0f,   .5f);
		public static Color cOldLace	  = new Color (.99f,.96f, .9f );
		public static Color cOlive 		  = new Color (.5f, .5f, 0f);
		public static Color cOliveDrab	  = new Color (.42f,.56f, .14f );
		public static Color cOrange		  = new Color (1f,.65f, 0f);
		public static Color cOrangeRed	  = new Color (1f,.27f, 0f);
		public static Color cOrchid 	  = new Color (.85f,.44f, .84f );
		public static Color cPaleGoldenRod = new Color (.93f,.91f, .67f );
		public static Color cPaleGreen	  = new Color (.6f,.98f, .6f );
		public static Color cPaleTurquoise = new Color (.69f,.93f, .93f );
		public static Color cPaleVioletRed = new Color (.86f,.44f, .58f );
		public static Color cPapayaWhip   = new Color (1f,.94f, .84f );
		public static Color cPeachPuff	  = new Color (1f,.85f, .73f );
		public static Color cPeru 		  = new Color (.8f,.52f, .25f );
		public static Color cPink 		  = new Color (1f,.75f, .8f );
		public static Color cPlum 		  = new Color (.87f,.63f, .87f );
		public static Color cPowderBlue	  = new Color (.69f,.88f, .9f );
		public static Color cPurple 	  = new Color (.5f, 0f, .5f);
		public static Color cRebeccaPurple = new Color ( .4f, .2f, .6f);
		public static Color cRed 		  = new Color (1f, 0f,   0f);
		public static Color cRosyBrown	  = new Color (.74f,.56f, .56f );
		public static Color cRoyalBlue	  = new Color (.25f,.41f, .88f );
		public static Color cSaddleBrown  = new Color (.55f,.27f, .07f );
		public static Color cSalmon 	  = new Color (.98f,.5f, .45f );
		public static Color cSandyBrown	  = new Color (.96f,.64f, .38f );
		public static Color cSeaGreen	  = new Color (.18f,.55f, .34f );
		public static Color cSeaShell	  = new Color (1f,.96f, .93f );
		public static Color cSienna 	  = new Color (.63f,.32f, .18f );
		public static Color cSilver 	  = new Color (.75f,.75f, .75f );
		public static Color cSkyBlue 	  = new Color (.53f,.81f, .92f );
		public static Color cSlateBlue	  = new Color (.42f,.35f, .8f );
		public static Color cSlateGray	  = new Color (.44f,.5f, .56f );
		public static Color cSnow 		  = new Color (1f, .98f, .98f );
		public static Color cSpringGreen  = new Color (0f, 1f, .5f  );
		public static Color cSteelBlue	  = new Color (.27f,.51f, .71f);
		public static Color cTan 		  = new Color (.82f,.71f, .55f);
		public static Color cTeal		  = new Color (0f, .5f, .5f);
		public static Color cThistle 	  = new Color (.85f,.75f, .85f );
		public static Color cTomato 	  = new Color (1f,.39f, .28f );
		public static Color cTurquoise 	  = new Color (.25f,.88f, .82f);
		public static Color cViolet		  = new Color (.93f,.51f, .93f );
		public static Color cWheat 		  = new Color (.96f,.87f, .7f );
		public static Color cWhite 		  = new Color (1f, 1f, 1f);
		public static Color cWhiteSmoke	  = new Color (.96f,.96f, .96f );
		public static Color cYellow 	  = new Color (1f, 1f, 0f);
		public static Color cYellowGreen  = new Color (.6f,.8f, .2f);

		public static string ToHex (this UnityEngine.Color c, bool alpha = true) {
			// Converting to Color32 clamps each channel to 0..1 and scales it to a byte.
			// Out-of-range values, including the -1 marker from Selected, therefore saturate to 00
			// or FF.
			UnityEngine.Color32 c32 = c;
			// Alpha comes first, then red, green and blue: Color(1, 0, 0, 1) gives "FFFF0000", or
			// "FF0000" when alpha is false.
			string hex = (alpha ? c32.a.ToString ("X2") : string.Empty) + c32.r.ToString ("X2") + c32.g.ToString ("X2") + c32.b.ToString ("X2");
			return hex;
		}

		public static string ToHex (this UnityEngine.Color32 color, bool alpha = true) {
			// Same layout with no conversion step; X2 pads each byte to two uppercase hex digits,
			// so 10 becomes "0A".
			string hex = (alpha ? color.a.ToString ("X2") : string.Empty) + color.r.ToString ("X2") + color.g.ToString ("X2") + color.b.ToString ("X2");
			return hex;
		}

		public static Color Selected(this Color color, int r, int g, int b, int a) {
			// A flag above zero keeps that channel, while zero or a negative flag writes -1. For
			// example, (0.2, 0.4, 0.6, 0.8).Selected(1, 0, 0, 1) gives (0.2, -1, -1, 0.8).
			return new Color (r > 0 ? color.r : -1f,g > 0 ? color.g : -1f,b > 0 ? color.b : -1f,a > 0 ? color.a : -1f);
		}

		/// <summary>
		/// Color is a struct, so color is a copy and only the returned value carries the change.
		/// Continuing the example, (0, 0, 0, 1).SelectiveSet((0.2, -1, -1, 0.8)) returns (0.2, 0,
		/// 0, 0.8).
		/// </summary>
		public static Color SelectiveSet(this Color color, Color v) {
			// The test is >= 0, so a channel of exactly 0 in v is still copied; only negative
			// channels are skipped.
			if (v.r >= 0f)
				color.r = v.r;
			if (v.g >= 0f)
				color.g = v.g;
			if (v.b >= 0f)
				color.b = v.b;
			if (v.a >= 0f)
				color.a = v.a;

			return color;
		}

		public static Color From(Vector3 c) {
			// Vector x, y and z become r, g and b, with alpha fixed at 1.
			return new Color (c.x, c.y, c.z, 1f);
		}

		public static Color From(float v) {
			// Alpha also takes v, so From(0.5f) is a half-transparent mid gray; the two-argument
			// overload gives an opaque gray.
			return new Color (v, v, v, v);
		}

		public static Color From(float v, float alpha) {
			// The gray level and the alpha are set on their own, so From(0.5f, 1f) is an opaque
			// mid gray.
			return new Color (v, v, v, alpha);
		}

	}
}
