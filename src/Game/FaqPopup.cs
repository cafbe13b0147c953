/*
 * Shows paged FAQ entries from FaqManager.ShowFaq in a popup, with arrow buttons to step through
 * them and Escape to close it. Show resets to page 0 and renders. SetPage fills the title and body
 * through Localization, picks either the text-only or the text-with-image layout, and rebuilds the
 * image under _go_to_add. ChangePage moves the index and renders again when it is in range.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.UI;

namespace Game
{
    public class FaqPopup : SimplePopup
    {
        public GameObject _btn_right;
        public GameObject _btn_left;

        private int _actual_page;
        private JSONArray _ar_pages;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ClosedPopUp();
                return;
            }
        }

        public void Show(ButtonResponse cp)
        {
            _actual_page = 0;
            _callback_popup = cp;
            _ar_pages = FaqManager.ShowFaq();
            // With no pages the popup is never activated, though the callback has already been
            // stored.
            if (_ar_pages == null)
            {
                return;
            }
            SetPage();
            gameObject.SetActive(true);
        }

        private void SetPage()
        {
            // The right arrow hides on the last page and the left on the first; with one page both
            // hide.
            _btn_right.SetActive(_actual_page != _ar_pages.Count - 1);
            _btn_left.SetActive(_actual_page != 0);

            JSONNode page = _ar_pages[_actual_page];
            string title = page["title"];

            string title_tr = Localization.getTranslation(title);
            _txt_title.text = title_tr;

            string image_source = page["image"];
            // An image name longer than one character selects the image layout.
            _txt_image_body.gameObject.SetActive(image_source != null && image_source.Length > 1);
            _txt_body.gameObject.SetActive(!(image_source != null && image_source.Length > 1));

            string body = page["description"];
            string body_tr = Localization.getTranslation(body);
            _txt_body.text = body_tr;
            _txt_image_body.text = body_tr;

            foreach (Transform child in _go_to_add.transform)
            {
                GameObject.Destroy(child.gameObject);
            }

            if (image_source == null || image_source.Length <= 1)
            {
                return;
            }

            // Sprite and native size are set on the loaded prefab asset before it is instantiated,
            // so the copy carries them.
            GameObject go_aux_image = Resources.Load("Prefabs/clean_image") as GameObject;
            Image img_to_assign = go_aux_image.GetComponent<Image>();
            Sprite s_image = Resources.Load<Sprite>("Faq/" + image_source);
            if (img_to_assign != null)
            {
                img_to_assign.sprite = s_image;
                img_to_assign.SetNativeSize();
            }

            go_aux_image = Instantiate(go_aux_image);
            go_aux_image.transform.parent = _go_to_add.transform;
            go_aux_image.transform.localScale = Vector3.one;
            go_aux_image.transform.localPosition = Vector3.zero;

        }

        public void ChangePage(int num)
        {
            // The index changes before the range check, so an out-of-range step leaves
            // _actual_page outside 0..Count-1 without rendering; a step back in the other
            // direction returns it to range.
            _actual_page += num;
            if (_actual_page < 0 || _actual_page >= _ar_pages.Count)
            {
                return;
            }

            SetPage();
        } // void 



    } // class
} // namespace 
