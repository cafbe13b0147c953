/*
 * Shows a two-choice popup by parenting two supplied objects under the slots _sel_a and _sel_b;
 * the chosen answer goes to the action given to Show, and the slot contents are destroyed when the
 * popup closes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game {
    public class SelectPopup : SimplePopup
    {
		public Transform _sel_a;
		public Transform _sel_b;


		void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape)) { ClosePopup(0); return; }
		}

		public void Show(string title,GameObject go_a, GameObject go_b, System.Action<RESPONSE_POPUP> cp)
		{
			_action_response = cp;
			_txt_title.text = Localization.getTranslation(title,'$').ToUpper();
			SetPanel(go_a, _sel_a);
			SetPanel(go_b, _sel_b);
		}

		void SetPanel(GameObject go, Transform sel)
		{
			if (go == null || sel == null) { return; }
			go.transform.SetParent(sel);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Buttons pass the enum value as an int, so 5 means SELECT_B; any real answer closes at
		/// once, while NONE plays the close animation.
		/// </summary>
		public void SelectionInPopup(int n_response)
		{
			RESPONSE_POPUP rp = (RESPONSE_POPUP)n_response;
			_last_rp = rp;
			if (rp != RESPONSE_POPUP.NONE) { ClosedPopUp(); return; }
			_anim.SetTrigger("close");
		}


		void CleanGameObject(Transform trn)
		{
			if (trn != null)
			{
				foreach (Transform t in trn)
				{
					Destroy(t.gameObject);
				}
			}
		}

		public override void ClosedPopUp()
		{
			CleanGameObject(_sel_a); CleanGameObject(_sel_b);
			base.ClosedPopUp();
		}
	}
}
