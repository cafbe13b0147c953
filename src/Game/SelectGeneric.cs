/*
 * Fills a selection card with a translated, upper-cased title and, when an image is assigned, the
 * named Resources sprite at its native size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class SelectGeneric : MonoBehaviour
    {
        public Image _img;
        public Text _txt;


        public void SetupSelection(string name_sprite,string title)
        {
            _txt.text = Localization.getTranslation(title, '$').ToUpper();
            Sprite sp = Resources.Load<Sprite>(name_sprite);
            if (_img != null) { _img.sprite = sp; _img.SetNativeSize(); }
        }
    }
}
