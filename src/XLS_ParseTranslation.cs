using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
[ExecuteInEditMode]
public class XLS_ParseTranslation : XLSParser
{
	/// <summary>
	/// Points to whichever instance ran Awake last.
	/// </summary>
	public static XLS_ParseTranslation current;

	[System.Serializable]
	public class Translations
	{
		public string[] strings;
	}

	[System.Serializable]
	public class ActRows
	{
		public int rigaFrom;
		public int rigaTo;
	}

	/// <summary>
	/// Read in pairs by position: froms[i] and tos[i] belong to the same range.
	/// </summary>
	static int[] froms = {155, 180, 206, 239, 272, 284, 308, 333, 349, 368};
	static int[] tos = {179, 205, 238, 271, 283, 307, 332, 348, 367, 409};

	[Space (5)]
	public int colonna;
	public Translations[] activities;
	public ActRows[] rows = new ActRows[10];


	private Dictionary<string, string> translations;

	void Awake ()
	{
		current = this;

		// With no activities the dictionary stays null, and every lookup will then fail.
		if (activities == null)
		{
			return;
		}

		translations = new Dictionary<string, string> ();
		// Keys are consecutive integers starting at 153, running through the activities in
		// order. If activities[0] holds 3 strings, activities[1] starts at "156".
		int k = 153;
		// Reads up to ten entries in activities.
		for (int i = 0; i < 10 && i < activities.Length; i++)
		{
			string[] strings = activities [i].strings;
			for (int j = 0; j < strings.Length; j++)
			{
				translations.Add (k.ToString (), strings [j]);
				k++;
			}
		}
	}

	public string GetTranslationByKey (string key)
	{
		// Throws KeyNotFoundException for a key that was never added.
		return translations [key];
	}
}

/*
*
* COLONNE		A	B	C	D	E	F	G
*
* AFFERRAGGIO
*    RIGHE		155	180	206	239 272 284	308
* 	
*  VAI ALLE 	179	205	238	271	283	307	332
*  ALTRE ATT.
*  RIGHE
* 
* 
* 
* 
* 
* 	COLONNE		A	B	C	D	
*				333	349	368
* 	VAI ALLE 	348	367	409
*  ALTRE 
*  ATTIVITA
*  RIGHE
*/
