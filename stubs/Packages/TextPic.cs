// Stand-in for the asset-store UnityEngine.UI.Extensions.TextPic: a Text whose links raise onHrefClick with their name.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class TextPic : Text
    {
        [Serializable]
        public class HrefClickEvent : UnityEvent<string> { }

        public HrefClickEvent onHrefClick = new HrefClickEvent();
    }
}
