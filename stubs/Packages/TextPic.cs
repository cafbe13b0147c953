// Stand-in for the asset-store UnityEngine.UI.Extensions.TextPic: a Text whose links raise onHrefClick with their name.
// There is no text layout to hit, so a click raises the first <a href=...> link of the text.
using System;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text, IPointerClickHandler
    {
        [Serializable]
        public class HrefClickEvent : UnityEvent<string> { }

        public HrefClickEvent onHrefClick = new HrefClickEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            Match link = Regex.Match(text, "<a href=([^>]+)>");
            if (link.Success) onHrefClick.Invoke(link.Groups[1].Value);
        }
    }
}
