/*
 * Picks the FAQ popup pages for the game's current state. Start loads a JSON file from streaming
 * assets. ShowFaq goes through the last awakened instance and builds a lowercase key from
 * PlayerRobot's last status, adding the main panel when the status is main_menu. It maps the edit
 * states onto make_activity and make_free and looks up the array. For make_free it drops entries
 * meant for other robots. With no PlayerRobot, main_menu#build is used.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

namespace Game {
    public class FaqManager : MonoBehaviour {

        static FaqManager s_current;

        JSONNode root_faqs;

        JSONArray ar_pages;

        private void Awake() {
            s_current = this;
        }

        void Start() {
            Debug.Log("Start Faq");
            // Loaded in Start, so calls before Start find root_faqs null.
            root_faqs = SchemeSerializer.LoadTutorial(Application.streamingAssetsPath + "/Faq/base.json");

            if (root_faqs == null) {
                Debug.Log("FAQ JSON INESISTENTE");
            }
        }

        public static JSONArray ShowFaq() {
            return s_current.ShowActualFaq();
        }

        public JSONArray ShowActualFaq() {
            JSONArray popups = GetActualPopUps();

            if (popups == null) {
                Debug.Log("arr_popups not found");
                string key_format = "main_menu#build";

                popups = ((JSONArray)(root_faqs[key_format]));
            }

            Debug.Log(":: " + popups.Count + " " + ((string)popups[0]["title"]));
            //mostrar los popups o el array que se tenga que mostar. Establecer siguiente si es un array
            return popups;
        }

        JSONArray GetActualPopUps() {
            if (PlayerRobot.s_current == null) return null;

            string _catgInformation = (PlayerRobot.last_active_status_game).ToString().ToLower();

            if (_catgInformation == "main_menu") {
                // A main_menu status with a build panel gives main_menu#build, the same key as the
                // fallback.
                _catgInformation += "#" + PlayerRobot.last_active_main_panel.ToString().ToLower();
            }

            Debug.Log("GetActualPopUps " + _catgInformation);

            // The edit screens reuse the pages of the matching make screens.
            if (_catgInformation == "edit_activity")
                _catgInformation = "make_activity";

            if (_catgInformation == "edit")
                _catgInformation = "make_free";

            JSONArray ret = (JSONArray)(root_faqs[_catgInformation]);

            //Seleccionar descripcion bloques especificos en free
            if (_catgInformation == "make_free") {
                ret = CleanForActualRobot(ret);
            }
            return ret;
        }




        //Eliminar entradas que no valen para el robot actual

        JSONArray CleanForActualRobot(JSONArray p_ar) {

            // If no block list comes back, nothing is removed.
            string[] ids_by_robot = PlayerRobot.GetBlocksByID(GUI_Crea.ROBOT);

            List<int> n_deletes = new List<int>();

            if (ids_by_robot != null) {
                for (int i = 0; i < p_ar.Count; i++) {

                    JSONNode objson = p_ar[i];
                    string id_buton = (string)objson["id"];

                    // Entries without an id, or with an id of one character or fewer, are always
                    // kept. Longer ids are kept only if they are in the robot's list.
                    if (id_buton != null && id_buton.Length > 1) {
                        bool esValido = false;
                        for (int j = 0; j < ids_by_robot.Length; j++) {
                            if (ids_by_robot[j] == id_buton) {
                                esValido = true;
                                break;
                            }
                        }

                        if (!esValido) n_deletes.Add(i);
                    }
                }
            }

            // Example: ids motor, led and an empty id, with the robot list {motor}: only index 1
            // is marked, and the result holds motor and the empty-id entry.
            if (n_deletes.Count > 0) {
                //copiar array sin los indices rechazados
                CloneJsonArray(p_ar, n_deletes);

                // The result is the ar_pages field. Each filtering builds a new array, so arrays
                // returned earlier are not changed.
                return ar_pages;
            }
            else return p_ar;
        }

        void CloneJsonArray(JSONArray ar, List<int> n_deletes) {

            ar_pages = null;
            ar_pages = new JSONArray();

            // Keeps the original order and adds the same node objects, skipping every index in
            // n_deletes.
            for (int i = 0; i < ar.Count; i++) {

                bool noadd = false;
                foreach (int j in n_deletes) {
                    if (j == i) noadd = true;
                }

                if (noadd) continue;

                JSONNode n = ar[i];
                ar_pages.Add(n);
            }

        }



    }
}
