/*
 * Logs the name of each link clicked in the TextPic on the same object. The listener is attached
 * in OnEnable and removed in OnDisable, so it stays registered only while this component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI.Extensions ;
using UnityEngine.Events;

public class testHref : MonoBehaviour {
    public  TextPic         textPic;
    
    private void Awake()
    {
        textPic = GetComponent<TextPic>();
    }
    private void OnEnable()
    {
        textPic.onHrefClick.AddListener(OnHrefClick);
    }

    private void OnDisable()
    {
        textPic.onHrefClick.RemoveListener(OnHrefClick);
    }

    void OnHrefClick(string hrefName)
    {
        Debug.Log("Click on the " + hrefName);
    }
}
