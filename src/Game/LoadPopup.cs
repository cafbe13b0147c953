/*
 * Drives a save and load dialog for programs kept under the app's persistent data path, each
 * program in its own folder below programs_section. OpenSave and OpenLoad set the buttons and hint
 * text, then CheckAllSaveFile scans the folders into _info_save_files and UpdateAllFile rebuilds
 * one SaveLine row per entry, wiring each row back to SelectLine and DeleteFile by its index.
 * Saving and loading move the working project between programs_section/<name>/ and
 * current_<ROBOT>/, and switch its .lab file between the names current.lab and <name>.lab. Every
 * list change goes through CheckAllSaveFile, which also clears the name field and the selection,
 * so row indexes match the rebuilt array.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


namespace Game
{
    public class LoadPopup : SimplePopup
    {
        /// <summary>
        /// _cnt is the scroll content that holds the rows; the two button objects are toggled so
        /// only one of load and save is visible.
        /// </summary>
        public GameObject _cnt, _btn_load, _btn_save;
        /// <summary>
        /// Holds the typed name when saving, and the chosen file name without its extension when
        /// loading.
        /// </summary>
        public InputField _if_name_file;
		RectTransform _rt_content;

        public static LoadPopup s_current;

		/// <summary>
		/// One .lab file per project folder, in the order GetDirectories returned the folders; row
		/// i of the list maps to entry i.
		/// </summary>
		System.IO.FileInfo[] _info_save_files;
		/// <summary>
		/// Set by SelectLine or DeleteFile and read by ResponsePopUpCancel; CheckAllSaveFile resets
		/// it to null.
		/// </summary>
		System.IO.FileInfo _file_info_selected;
        /// <summary>
        /// Filled lazily by SimpleClose.
        /// </summary>
        Animator _anim_popup;

        /// <summary>
        /// The content RectTransform is cached before the object is hidden, so it is ready whenever
        /// the popup is activated later.
        /// </summary>
        void Awake()
        {
            _rt_content = _cnt.transform.GetComponent<RectTransform>();
            gameObject.SetActive(false);
        }

        void Start()
        {
        }

        void Update()
        {
            // Escape plays the closing animation instead of hiding the popup at once.
            if (Input.GetKeyDown(KeyCode.Escape)) { SimpleClose(); return;  }
        }

        public void OpenSave()
        {
            _if_name_file.placeholder.GetComponent<Text>().text = Localization.getTranslation("$089$Inserisci il nome del file ...",'$');
            // Saving needs typing; in load mode the field is disabled and only SelectLine fills
            // it.
            _if_name_file.enabled = true;
            SetupButton(false);
            CheckAllSaveFile();
        }

        public void OpenLoad()
        {
            _if_name_file.placeholder.GetComponent<Text>().text = Localization.getTranslation("$087$Seleziona il file che vuoi caricare ...", '$');
            _if_name_file.enabled = false;
            SetupButton(true);
            CheckAllSaveFile();
        }

        /// <summary>
        /// Activates the popup if it is hidden, then shows exactly one button: load true shows the
        /// load button, false the save button.
        /// </summary>
        public void SetupButton(bool load)
        {
            if (!gameObject.activeSelf) { gameObject.SetActive(true); }
            _btn_load.SetActive(load);
            _btn_save.SetActive(!load);
        }

        void CheckAllSaveFile()
        {
            _if_name_file.text = string.Empty;  ///svuoto il campo dopo l'operazione di salvataggio
			_file_info_selected = null;         ///svuoto anche il riferimento alla selezione del file
            //controllo per la path della directory
            string path = Application.persistentDataPath;
            string extension = string.Empty;
            // Only the MAKE_FREE status switches to the programs_section folder and the .lab
            // filter, creating the folder on first use; any other status scans the root data path
            // with the pattern as it stands.
            if (PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_FREE)
            {
                path += "/programs_section/";
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
                extension = "*.lab";
            }

            DirectoryInfo info = new DirectoryInfo(path);
			DirectoryInfo[] dirs = info.GetDirectories();

			List<FileInfo> fil = new List<FileInfo>();

			// Each subdirectory is one saved project; only the first matching file in it is
			// listed, and folders with no match are left out, so folders A holding A.lab and an
			// empty folder B give a one-entry list.
			for (int i = 0; i < dirs.Length; i++)
			{
				if (dirs[i].GetFiles(extension).Length > 0)
				{
					fil.Add(dirs[i].GetFiles(extension)[0]);
				}
			}

			_info_save_files = fil.ToArray();
            UpdateAllFile();
        }
        

        /// <summary>
        /// Rebuilds the rows from _info_save_files and sizes the content to hold them.
        /// </summary>
        void UpdateAllFile()
        {
			//DESTROY MENU'S GAMEOBJECT CHILD
			foreach (Transform t in _cnt.transform) {	DestroyObject(t.gameObject);}

			float height_line = 116;
			// The starting content height assumes 116 units per row, so 3 files give 348.
			float h_tot_cnt = (_info_save_files.Length * height_line);

            Vector2 v2 = new Vector2(_rt_content.sizeDelta.x, h_tot_cnt);

            _cnt.transform.GetComponent<RectTransform>().localPosition = Vector3.zero;
			_cnt.transform.GetComponent<RectTransform>().sizeDelta = v2;
			
			for (int i = 0; i < _info_save_files.Length; i++)
			{
                GameObject line = Instantiate(Resources.Load("Prefabs/single_save_line", typeof(GameObject))) as GameObject;
                line.transform.parent = _cnt.transform;
                line.transform.localScale = Vector3.one;
				// Row spacing then comes from the prefab's own height.
				height_line = line.transform.transform.GetComponent<RectTransform>().sizeDelta.y;

				line.transform.localPosition = new Vector3(0, (-height_line * i), 0);
				
				RectTransform rt = line.GetComponent<RectTransform>();
				// Rows are anchored across the top edge and stacked downward: with height 116, row
				// 2 gets offsetMin.y -348 and offsetMax.y -232, a band 116 tall.
				rt.anchorMin = new Vector2(0.0f, 1.0f);
                rt.anchorMax = new Vector2(1.0f, 1.0f);
				v2 = new Vector2(0, (-height_line * i) - height_line);
				rt.offsetMin = v2;
                v2 = new Vector3(0, v2.y + height_line);
                rt.offsetMax = v2;

				// The index passed here is the one SelectLine and DeleteFile later use to look up
				// _info_save_files.
				line.transform.GetComponent<SaveLine>().SetupLine(_info_save_files[i].Name, i, 
                    new SaveLine.ResponseSelectLine(SelectLine),new SaveLine.CancelSelectLine(DeleteFile));
			}
			
			height_line = _cnt.transform.GetComponent<RectTransform>().sizeDelta.y;
            // The content is then moved down by its own height, for example to -348 for three
            // rows.
            _cnt.transform.localPosition = new Vector3(0, -height_line, 0);
		}

        /// <summary>
        /// Called by a row with its index; it remembers the file and puts its name without the last
        /// extension into the field.
        /// </summary>
        public void SelectLine(int n_line)
        {
			_file_info_selected = _info_save_files[n_line];
			string s_tmp = _file_info_selected.Name;
			// A name with no dot leaves the field empty, since the join takes zero parts.
			string[] s_split = s_tmp.Split('.');
			// Only the extension is dropped, so "a.b.lab" shows as "a.b".
			s_tmp = string.Join(".", s_split, 0, s_split.Length - 1);
			_if_name_file.text = s_tmp;
		}

        /// <summary>
        /// Called by a row's cancel button; it deletes nothing itself but checks that the file
        /// still exists, marks it selected and asks a question whose answer goes to
        /// ResponsePopUpCancel.
        /// </summary>
        void DeleteFile(int n_line)
        {
			FileInfo f_tmp = _info_save_files[n_line];
			string s_name = f_tmp.FullName;
			if (!File.Exists(s_name))
			{
				Debug.Log("no " + f_tmp.FullName + " file exists");
				return;
			}

			_file_info_selected = f_tmp;
			// The ### in the translated text is replaced with the file name.
			SystemPopup.OpenQuestionPopUp("$103$Cancella programma", Localization.getTranslation("$092$Sei sicuro di voler cancellare il file ",'$').Replace("###", f_tmp.Name), ResponsePopUpCancel);
		}

        /// <summary>
        /// Deletion happens only on YES while a selection is still held; the rescan afterwards also
        /// clears the field.
        /// </summary>
        public void ResponsePopUpCancel(RESPONSE_POPUP rp)
        {
			if (rp == RESPONSE_POPUP.YES && _file_info_selected != null)
			{
                // The folder name is the file name without its extension, which matches how
                // SaveFile names the .lab after its folder.
                string file_name = Path.GetFileNameWithoutExtension(_file_info_selected.Name);
                SchemeSerializer.DeleteProjectFolder(file_name);

                _file_info_selected = null;
                CheckAllSaveFile();
            }
        }

        /// <summary>
        /// Loads the project named in the field: its folder's files go to the working folder
        /// current_&lt;ROBOT&gt;/, its .lab is renamed back to current.lab to undo SaveFile's
        /// rename, then the state, procedure tab and robot type are refreshed before the popup
        /// closes.
        /// </summary>
        public void CallLoadGame()
        {
            string file_name = _if_name_file.text;
            string path_file = Application.persistentDataPath + "/programs_section/" + file_name + "/";
            // An empty name does nothing.
            if (file_name == null || file_name.Length <= 0) { return; }

            string from_path = path_file;
            string to_path = Application.persistentDataPath + "/current_" + GUI_Crea.ROBOT + "/"; 
            SchemeSerializer.MoveProjectFiles(from_path, to_path);

            DirectoryInfo current_dir = new DirectoryInfo(to_path);
            // The first .lab found in the working folder is taken as the loaded program; copy then
            // delete acts as a rename that overwrites any existing current.lab.
            FileInfo[] files = current_dir.GetFiles("*.lab");

            //Rinominazione File per caricamento
            File.Copy(to_path + files[0].Name, to_path + "current.lab", true);
            File.Delete(to_path + files[0].Name);

            // Runs only after current.lab is in place.
            SchemeSerializer.ReloadPreviousState();

            GUI_TabManager.s_current.ReloadProcedureTab();

            // Controllo del tipo di robot del programma caricato
            object[] all_data = SchemeSerializer.ExtraData();
            // The first extra-data entry is read as the robot type; when it differs from
            // GUI_Crea.ROBOT the active type is switched.
            string r_type = (string)all_data[0];

            if (r_type != GUI_Crea.ROBOT)
            {
                GUI_Crea.SetNew_ROBOT(r_type);
            }
            SimpleClose();
        }

        /// <summary>
        /// Saves the procedure being edited. The name comes from name_field, or from the current
        /// entry of GUI_Crea.procedureNames when the field is null or empty; n_EditProcedure counts
        /// from 1, so procedure 1 sits at index 0.
        /// </summary>
        public void CallSaveProcedure(InputField name_field)
        {
            string path = Application.persistentDataPath;
            string procedure_name = GUI_Crea.procedureNames[GUI_Crea.n_EditProcedure - 1];
            string file_name = string.Empty;
            if (name_field == null) 
            {
                file_name = procedure_name;
            }
            else
            {
                file_name = name_field.text;
            }
            
            if(file_name == null || file_name.Length <= 0)
            {
                file_name = procedure_name;
            }

            path += "/current_" + GUI_Crea.ROBOT + "/";
            if (!Directory.Exists(path)) { Directory.CreateDirectory(path); Debug.LogWarning("Directory del programma non trovata!"); }
            // A new name replaces the procedure's entry in the list.
            if (procedure_name != file_name) { GUI_Crea.procedureNames[GUI_Crea.n_EditProcedure - 1] = file_name; }

            //Check if is a valid Procedure!
            if (!SystemPopup.IsValidProcedure()) { SystemPopup.OpenSimplePopUp("$412$ERRORE", "$448$Impossibile salvare la procedura, non è consentito lasciare blocchi terminali che non siano condizioni", EmptyResponse);  return; }

            SaveProcedureFile(file_name);
        }

        /// <summary>
        /// Answer to the overwrite question from CallSaveGame; only YES saves.
        /// </summary>
        public void ResponsePopUpSave(RESPONSE_POPUP rp) {
			if (rp == RESPONSE_POPUP.YES) { SaveFile(); }
		}


        /// <summary>
        /// Case-insensitive match against the last scanned list, so "Robot.lab" counts as
        /// overwriting "robot.lab".
        /// </summary>
        bool IsOverwriteFile(string name_file)
        {
			foreach (FileInfo f in _info_save_files)
			{
				if (f.Name.ToLower() == name_file.ToLower()) { return true;  }
			}
			return false;
		}

        /// <summary>
        /// Moves the working folder's files into programs_section/&lt;name&gt;/ and renames
        /// current.lab there to &lt;name&gt;.lab, the name that CallLoadGame and
        /// ResponsePopUpCancel rely on; the success popup's callback rescans the list.
        /// </summary>
        void SaveFile()
        {
            string name_file = _if_name_file.text;

            string path_prog = Application.persistentDataPath;
            string path_current = Application.persistentDataPath + "/current_" + GUI_Crea.ROBOT + "/";
            string from_path = path_current;
            string to_path = path_prog + "/programs_section/" + name_file + "/";
            SchemeSerializer.MoveProjectFiles(from_path, to_path);

            //Rinominazione File
            string filename = name_file + ".lab";
            File.Copy(to_path + "current.lab", to_path + filename, true);
            File.Delete(to_path + "current.lab");
            SystemPopup.OpenSimplePopUp("$091$Salva il file", Localization.getTranslation("$095$Il file \n è stato salvato con successo.",'$').Replace("###", name_file), ResponsePopUpWriteFile);
		}


        /// <summary>
        /// Handler for the save button: it rejects an empty name, saves the current state, then
        /// either asks before overwriting an existing &lt;name&gt;.lab or saves at once.
        /// </summary>
        public void CallSaveGame()
        {
            string path = Application.persistentDataPath;
            string file_name = _if_name_file.text;
            if (file_name == null || file_name.Length <= 0) { SystemPopup.OpenSimplePopUp("$412$ERRORE", "$504$Inserisci un nome per il file da salvare.", EmptyResponse); return; }

            // The state is saved before the overwrite question, so the YES path and the direct
            // path both reach SaveFile after this call.
            SchemeSerializer.SaveCurrentState();
			file_name = file_name + ".lab";
            
			if (IsOverwriteFile(file_name)){

				// The question shows the name as typed, without the extension.
				SystemPopup.OpenQuestionPopUp("$091$Salve il file", Localization.getTranslation("$096$Esiste già il file ###. \n sei sicuro di volerlo sovrascrivere?",'$').Replace("###",_if_name_file.text), ResponsePopUpSave);
				return;
			}
            SaveFile();
        }

        //-------------PROCEDURE--------------------

        void SaveProcedureFile(string name_file)
        {
            // Writes P<n>.prc into the working folder with the name as extra data, then the
            // procedure logic, so procedure 2 for robot X goes to current_X/P2.prc; success clears
            // GUI_Crea.dirtyProcedure.
            string path = Application.persistentDataPath;
            path = path + "/current_" + GUI_Crea.ROBOT;
            string prc_filename = path + "/P" + GUI_Crea.n_EditProcedure + ".prc";

            SchemeSerializer.SerializePrjOnDisk(prc_filename, new object[] { name_file });

            SchemeSerializer.SerializeProcedureLogic(path, GUI_Crea.n_EditProcedure);
            SystemPopup.OpenSimplePopUp("$091$Salva il file", Localization.getTranslation("$499$La procedura \n è stata salvata con successo.", '$').Replace("###", name_file), EmptyResponse);
            GUI_Crea.dirtyProcedure = false;
        }

        /// <summary>
        /// Runs after the save-success popup so the list shows the new entry.
        /// </summary>
        public void ResponsePopUpWriteFile(RESPONSE_POPUP rp) { CheckAllSaveFile(); }
		public void EmptyResponse(RESPONSE_POPUP rp) { if (rp == RESPONSE_POPUP.OK) { Debug.Log("OK!!"); } }

        /// <summary>
        /// Fires the close trigger on the popup's Animator, which is fetched once and cached in
        /// _anim_popup.
        /// </summary>
        public void SimpleClose()
        {
            if (_anim_popup == null) 
			{ 
				_anim_popup = transform.GetComponent<Animator>();
				if (_anim_popup == null) { Debug.Log("Manca animator in Popup"); }
			}
            
            _anim_popup.SetTrigger("close");
        }

        /// <summary>
        /// Only hides the popup; unlike the base version it runs no response callbacks and keeps
        /// _last_rp.
        /// </summary>
        public override void ClosedPopUp()
        {
            gameObject.SetActive(false);
        }
    }
}
