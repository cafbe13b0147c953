/*
 * Returns the text SmartLocalization's LanguageManager holds for the given key.
 */
using UnityEngine;
using SmartLocalization;

public static class StringExtensions
{
	public static string Localize (this string key)
	{
		return LanguageManager.Instance.GetTextValue (key);
	}
}
