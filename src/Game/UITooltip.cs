/*
 * Runs a single tooltip instance, stored in s_current on Awake, that all the static calls act on.
 * Show activates it, can swap in new content, places it beside a reference object with the up or
 * down pointer, plays the open animation and turns off PinchZoom scrolling. CloseTooltip stores
 * the chosen response and plays the close animation. EndClose, when called, passes that response
 * to the callback, turns scrolling back on and destroys the first content child. KillTooltip
 * deactivates the tooltip at once.
 */
using UnityEngine;
using UnityEngine.UI;
using TORDAZA;

namespace Game
{
    public class UITooltip : MonoBehaviour
    {

	public delegate void ResponseTooltip(string response); // which option was selected when close the tooltip

	public static UITooltip s_current = null;
	public Canvas _canvas;
	public GameObject _content;
	public ResponseTooltip response_tooltip;
	string _str_response;

	const float marign = 10.0f;

	Animator _anim;
	GameObject _up;
	GameObject _down;
	float _up_y;
	float _down_y;
	GameObject _bkg;
	
	RectTransform _rt_original; // original rect element

	bool OPENED;

        void Awake() {
            s_current = this;

            _anim = transform.GetComponent<Animator>();

            _up = transform.Find("pointer_up").gameObject;
            // Stores the pointer's anchored y minus half the tooltip height. SetupPosition adds
            // the current half height back, so the pointer keeps its offset from the edge after a
            // resize: with height 100 and y 60 this stores 10, and after resizing to 200 the
            // pointer goes to 110.
            _up_y = _up.transform.GetComponent<RectTransform>().anchoredPosition.y - transform.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
            _down = transform.Find("pointer_down").gameObject;
            _down_y = _down.transform.GetComponent<RectTransform>().anchoredPosition.y + transform.GetComponent<RectTransform>().sizeDelta.y * 0.5f;

            _bkg = transform.Find("bkg").gameObject;

            Hide();

            SetupSfx();

            OPENED = false;
	}

        #region Sound

        public void SetupSfx() {
	}

        #endregion

        /// <summary>
        /// Destroys every child of the content container before adding the new content, so only the
        /// new content is shown.
        /// </summary>
        public static void SetContent(GameObject content) {
            Transform container_t = s_current._content.transform;
            foreach (Transform t in container_t) {
                Destroy(t.gameObject);
	    }

            s_current.AddContent(content);
        }

        public void AddContent(GameObject content) {
            content.transform.parent = _content.transform;
            content.transform.localScale = Vector3.one;
            content.transform.localPosition = Vector3.zero;

            // readjuste size
            Vector2 size =   content.transform.GetComponent<RectTransform>().sizeDelta + new Vector2(marign, marign);
            transform.GetComponent<RectTransform>().sizeDelta = size;

            // readjuste bkg
            _bkg.transform.GetComponent<RectTransform>().sizeDelta = size;
        }

	/// <summary>
	/// Places the tooltip in screen pixels; canvas sizes are multiplied by scaleFactor, while the
	/// reference's bounds already carry it through lossyScale. Returns
	/// true when it sits below the reference with the up pointer, false when it moves above.
	/// </summary>
	public bool SetupPosition(GameObject go){

	        float scale_factor = _canvas.scaleFactor;
	        RectTransform rt_go = go.transform.GetComponent<RectTransform>();
	        Vector2 bounds = new Vector2((rt_go.sizeDelta.x * rt_go.lossyScale.x), (rt_go.sizeDelta.y * rt_go.lossyScale.y));
	        Vector2 pivot = go.transform.GetComponent<RectTransform>().pivot;

	        Vector2 sizet = transform.GetComponent<RectTransform>().sizeDelta;

	        // calc position
	        Vector3 pos = go.transform.position;
	        pos.z = 0;
	        // Moves x from the reference's pivot to its horizontal centre: with a width of 100 and
	        // pivot 0, x becomes x+50.
	        pos.x = pos.x - bounds.x * pivot.x + bounds.x * 0.5f;

	        // Candidate y below the reference: its bottom edge minus the up pointer height in
	        // pixels.
	        float y = pos.y - bounds.y * pivot.y - _up.transform.GetComponent<RectTransform>().sizeDelta.y * scale_factor;
	        bool IS_UP = true;
	        float pointy = _up_y;
	        Transform pointer_t = null;

	        // If the candidate y is below the tooltip's scaled height (200 for height 100 at scale
	        // 2), the tooltip goes above the reference instead: its top edge plus the tooltip
	        // height plus the down pointer height.
	        if (y < sizet.y * scale_factor) {
	            y = pos.y + bounds.y * pivot.y + sizet.y * scale_factor + _down.transform.GetComponent<RectTransform>().sizeDelta.y * scale_factor;
	            IS_UP = false;
	            pointer_t = _down.transform;
	            pointy = _down_y;
	        } else {
	            pointer_t = _up.transform;
	        }

	        pos.y = y;
	        // Keeps the unclamped centre so the pointer still aims at the reference after the box
	        // is clamped.
	        float point_x = pos.x;
   	 
	        // Clamps so half the scaled width stays on screen: width 300 at scale 1 moves x from
	        // 100 to 150.
	        if(pos.x - sizet.x * 0.5f * scale_factor < 0){
	           pos.x = sizet.x * 0.5f * scale_factor;
	        }
	        if(pos.x + sizet.x * 0.5f * scale_factor > Screen.width){
	           pos.x = Screen.width- sizet.x * 0.5f * scale_factor;
	        }
   	 
	        transform.position = pos;

	        // position point
	        Vector3 posp = pointer_t.position;
	        posp.x = point_x; // posicion de point
	        pointer_t.position = posp;

	        // Pointer height is rebuilt from the stored offset and the current height, because the
	        // content may have changed the tooltip's size.
	        Vector2 local = pointer_t.transform.GetComponent<RectTransform>().anchoredPosition;
	        if (IS_UP)
	            local.y = pointy + transform.GetComponent<RectTransform>().sizeDelta.y * 0.5f;
	        else
	            local.y = pointy - transform.GetComponent<RectTransform>().sizeDelta.y * 0.5f;

	        pointer_t.transform.GetComponent<RectTransform>().anchoredPosition = local;

	        return IS_UP;
	}

        /// <summary>
        /// Uses s_current without a null check, so an awakened instance must exist.
        /// </summary>
        public static void Show(GameObject reference, ResponseTooltip p_res_func = null, GameObject content = null) {


            if (Tutorial.BlockProgramTutorial.isActive) {
                Tutorial.TutorialRuntime.Execute( "OnTooltipOpened" );
            }


            s_current.gameObject.SetActive(true);
            // Cleared so that a close with no argument hands null to the callback.
            s_current._str_response = null;
            s_current.response_tooltip = p_res_func;

            if(content != null)
	        SetContent(content);

            // setup position
            bool IS_UP = s_current.SetupPosition(reference);
            s_current._up.SetActive(IS_UP);
            s_current._down.SetActive(!IS_UP);
            s_current._anim.Play("UiToolTip_open");

            // disable click
	    PinchZoom.ScrollEnabled(false);

            s_current.OPENED = true;
        }

	public void PlayBackButton() {
	    Sounds.PlayClip("Cancel", false);
	}

        /** Interna */
        public void Hide() {
	    // Skips playing the close animation while the state named hideTooltip is current.
	    if (!_anim.GetCurrentAnimatorStateInfo(0).IsName("hideTooltip")) {//si no lo esta jugando
		_anim.Play("UiToolTip_close");
	    }
	}

	public void EndClose(){
	    if(response_tooltip!=null){
		response_tooltip(_str_response);
	    }

	    _str_response = null;

	    // enable click
	    PinchZoom.ScrollEnabled(true);

            if (Tutorial.BlockProgramTutorial.isActive) {
                Tutorial.TutorialRuntime.Execute( "OnTooltipClosed" );
            }


            OPENED = false;
            // Only the first content child is destroyed here.
            if (_content.transform.childCount > 0) {
                Transform t = _content.transform.GetChild(0);
                Destroy(t.gameObject);
	    }

        }

        public static bool IsOpen() {
            return s_current.OPENED;
        }

	public static void CloseTooltip(string p_res){
            s_current._str_response = p_res;
	    CloseTooltip();
	}

        /// <summary>
        /// Deactivates with no animation, and does not itself call the response callback or turn
        /// scrolling back on.
        /// </summary>
        public static void KillTooltip() {
            if (s_current == null) return;
            s_current.gameObject.SetActive(false);
            s_current.OPENED = false;
        }

        public static void CloseTooltip() {
            if (s_current == null) return;
	    s_current.Hide();
	}

        /// <summary>
        /// Turns on or off the Button on the child named no_click.
        /// </summary>
        public static void EnabledClickEverywhere(bool enabled) {
            s_current.transform.Find("no_click").gameObject.GetComponent<Button>().enabled = enabled;
        }

    }
}
