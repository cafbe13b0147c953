/*
 * Turns a dropdown item whose label holds a store index into that store's name and flag;
 * unparsable labels show store 0.
 */
using UnityEngine;
using UnityEngine.UI;

using Game;

public class LocalizationSelection : MonoBehaviour {
	public Text        label;
	public Image       flag;

	void Start () {
		int idx = 0;
		int.TryParse(label.text, out idx);
		Localization.Store store = Localization.GetStore(idx);
		label.text = store.name;
		flag.sprite = Resources.Load<Sprite>("flags/"+store.codeFlag);
	}
}
