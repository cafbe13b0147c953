// The host's part of the start: the prefabs the app loads by name and every scene it loads, made in code with just
// the children and fields the scripts look up or bind (Unity keeps them as assets). Tests reuse them.
using System.Collections.Generic;
using System.Reflection;
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Setup
{
    /// <summary>
    /// One frame of a 60 fps run, about 0.0167 s.
    /// </summary>
    public const float DT = 1f / 60f;
    /// <summary>
    /// Each code makes a translation prefab, "XLS_TUTORIAL/IT" and "XLS_TUTORIAL/EN".
    /// </summary>
    public static readonly string[] Languages = { "it", "en" };

    // The start as the phone runs it: prefabs and scenes, the first scene for half a second (its permission requests), then
    // the main menu.
    public static void Start()
    {
        // Prefabs come first, because scene builders load them with Resources.Load when a scene is
        // built.
        Prefabs();
        Host.RegisterScene("scenes/MainMenu", MainMenu);
        Host.RegisterScene("scenes/RemoteController", RemoteController);
        // Both editor scenes use the same builder with tutorial off. This name and
        // ActivityProcedure carry no "scenes/" prefix.
        Host.RegisterScene("scenes/CreateFlowBlock", () => EditorScene());
        Host.RegisterScene("EditProcedure", () => EditorScene());
        Host.RegisterScene("scenes/ActivityTutorial", ActivityScene);
        Host.RegisterScene("ActivityProcedure", ActivityScene);
        Host.RegisterScene("TIMELINE/Viewer", Viewer);
        Host.BuildScene(FirstScene);
        // 30 frames of 1/60 s make the half second the first scene runs.
        for (int i = 0; i < 30; i++) Host.Frame(DT);
        SceneManager.LoadScene("scenes/MainMenu");
    }

    public static void Prefabs()
    {
        GameObject p = Host.NewPrefab("PLAYER");
        // Robot takes arm before drive, so ELEVATOR is the only robot with arm motors and no
        // direct drive. The strings after a Def's description are palette ids matching the
        // "Prefabs/<id>" entries, and FREE has no activities.
        p.AddComponent<PlayerRobot>()._robot_desc = new[] {
            Robot(RobotType.DRAWER, false, true, true, true, true, new[] { Def("Attivita1", "$750$DISEGNA UNA LINEA"), Def("Attivita2", "$751$DISEGNA UN QUADRATO") },
                Def("DrawerBase", "$756$DISEGNATORE BASE", "MoveButton", "TurnButton", "MotorLineButton"), Def("DrawerAdvanced", "$757$DISEGNATORE AVANZATO", "MoveButton", "TurnButton", "MotorLineButton")),
            Robot(RobotType.ELEVATOR, true, false, true, false, true, new[] { Def("Attivita3", "$752$SOLLEVA UN OGGETTO"), Def("Attivita4", "$753$TRASPORTA UN OGGETTO") },
                Def("ElevatorBase", "$758$ELEVATORE BASE", "MoveButton", "TurnButton", "ArmButton", "MotorLineButton"), Def("ElevatorAdvanced", "$759$ELEVATORE AVANZATO", "MoveButton", "TurnButton", "ArmButton", "MotorLineButton")),
            Robot(RobotType.ANALYZER, false, true, true, true, false, new[] { Def("Attivita5", "$754$SEGUI LA LUCE"), Def("Attivita6", "$755$EVITA GLI OSTACOLI") },
                Def("AnalyzerBase", "$760$ANALIZZATORE BASE", "MoveButton", "TurnButton"), Def("AnalyzerAdvanced", "$761$ANALIZZATORE AVANZATO", "MoveButton", "TurnButton")),
            Robot(RobotType.FREE, false, false, true, true, true, new RobotDefinition[0], Def("Free", "$019$Libero", "MotorLineButton")) };
        p.AddComponent<RobotControllerBLE>();
        p.AddComponent<AudioListener>();

        GameObject mic = Host.NewPrefab("ROBOTMIC");
        mic.AddComponent<AudioSource>();
        mic.AddComponent<BLEWalkieTalkieBot>();
        mic.AddComponent<Mic>();

        foreach (string l in Languages) {
            XLS_ParseTranslation x = Host.NewPrefab("XLS_TUTORIAL/" + l.ToUpper()).AddComponent<XLS_ParseTranslation>();
            // There are ten activity entries, indices 0 to 9, each with an empty string array.
            x.activities = new XLS_ParseTranslation.Translations[10];
            for (int i = 0; i < 10; i++) x.activities[i] = new XLS_ParseTranslation.Translations { strings = new string[0] };
        }

        GameObject sel = Host.NewPrefab("Prefabs/sel_generic");
        SelectGeneric sg = sel.AddComponent<SelectGeneric>();
        sg._img = Add<Image>(sel, "image");
        sg._txt = Add<Text>(sel, "Text");
        Host.NewPrefab("Prefabs/clean_image").AddComponent<Image>();

        GameObject sys = Host.NewPrefab("SystemPopup");
        SystemPopup s = sys.AddComponent<SystemPopup>();
        sys.AddComponent<FaqManager>();
        s.sp = Popup<SimplePopup>(sys, "SimplePopup");
        s.sp_light = Popup<SimplePopup>(sys, "LightPopup");
        s.selp = Popup<SelectPopup>(sys, "SelectPopup");
        s.selp._sel_a = Child(s.selp.gameObject, "sel_a").transform;
        s.selp._sel_b = Child(s.selp.gameObject, "sel_b").transform;
        s.faq = Popup<FaqPopup>(sys, "FaqPopup");
        s.faq._btn_right = Child(s.faq.gameObject, "right");
        s.faq._btn_left = Child(s.faq.gameObject, "left");
        s._button_tutorial = Child(sys, "tutorial_buttons");
        Child(s._button_tutorial, "button_skip");
        Child(s._button_tutorial, "button_back").tag = "Tutorial"; // BlockProgramTutorial finds it by tag and name
        // The tutorial buttons stay hidden until shown.
        s._button_tutorial.SetActive(false);
        s.ble = Popup<BlePopup>(sys, "BlePopup");
        s.ble._anim = s.ble.GetComponent<Animator>(); // BlePopup's own Awake hides the one of SimplePopup that sets it
        s.ble._cnt = Child(s.ble.gameObject, "devices");
        s.ble._cnt.AddComponent<RectTransform>();
        Serialized(s.ble, "disconnect_b", Add<Button>(s.ble.gameObject, "disconnect"), "scan_b", Add<Button>(s.ble.gameObject, "scan"),
            "close_b", Add<Button>(s.ble.gameObject, "close"), "buttonDisconnectActive", Child(s.ble.gameObject, "disconnect_on"),
            "buttonScanActive", Child(s.ble.gameObject, "scan_on"), "buttonCloseActive", Child(s.ble.gameObject, "close_on"), "circleWaiting", Child(s.ble.gameObject, "waiting"));
        GameObject line = Host.NewPrefab("Prefabs/single_device_line");
        line.AddComponent<RectTransform>().sizeDelta = new Vector2(600f, 116f);
        DeviceLine dl = line.AddComponent<DeviceLine>();
        dl._text_name = Add<Text>(line, "name");
        dl.bt_icon = Child(line, "bt_icon");
        dl.bt_icon.SetActive(false);
        s.lp = Add<LoadPopup>(sys, "LoadPopup"); // left active: its own Awake hides it
        s.lp.gameObject.AddComponent<Animator>().controller = Closing("ClosedPopUp");
        s.lp._cnt = Child(s.lp.gameObject, "files");
        s.lp._cnt.AddComponent<RectTransform>();
        s.lp._btn_load = Child(s.lp.gameObject, "load");
        s.lp._btn_save = Child(s.lp.gameObject, "save");
        s.lp._if_name_file = Add<InputField>(s.lp.gameObject, "name");
        // The placeholder Text is a child of the input field.
        s.lp._if_name_file.placeholder = Add<Text>(s.lp._if_name_file.gameObject, "Placeholder");
        GameObject save = Host.NewPrefab("Prefabs/single_save_line");
        save.AddComponent<RectTransform>().sizeDelta = new Vector2(600f, 116f);
        save.AddComponent<SaveLine>()._text_name = Add<Text>(save, "name");

        GameObject lang = Host.NewPrefab("PopupLanguage");
        PopupLanguage pl = lang.AddComponent<PopupLanguage>();
        pl.black = Add<Image>(lang, "black");
        // The backdrop is black at 60% opacity.
        pl.black.color = new Color(0f, 0f, 0f, 0.6f);
        pl.container = Child(lang, "container");
        Dropdown d = Add<Dropdown>(pl.container, "Dropdown");
        d.captionText = Add<Text>(d.gameObject, "Label");
        Add<Image>(d.captionText.gameObject, "flag");

        GameObject item = Host.NewPrefab("sound_item");
        item.AddComponent<Button>().GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 40f);
        Add<Text>(item, "Text");
        // The editor and viewer prefabs come last.
        EditorPrefabs();
        ViewerPrefabs();
    }

    // The first scene: the Localization object (with the UI sounds pool and its clips) and the permission requests.
    public static void FirstScene()
    {
        GameObject l = new GameObject("Localization");
        // English uses flag code "gb", while its store and language codes are "en".
        l.AddComponent<Localization>().stores = new[] { Store("Italiano", "it", "it", "it"), Store("English", "en", "en", "gb") };
        TORDAZA.Sounds sounds = l.AddComponent<TORDAZA.Sounds>();
        // blank placeholder clips under every name src plays
        foreach (string n in new[] { "Alert", "BLE_switch_on", "BLE_switch_off", "Build_01", "Build_02", "Build_Special_01", "Build_Special_02",
            "Button", "Cancel", "slide", "Camera_start", "Camera_stop", "Click_photo" })
            sounds.clips.SafeAdd(n, AudioClip.Create(n, 4410, 1, 44100, false));
        new GameObject("AndroidPermissions").AddComponent<AndroidPermissions>().permissions = new[] {
            "android.permission.ACCESS_COARSE_LOCATION", "android.permission.RECORD_AUDIO", "android.permission.CAMERA", "android.permission.WRITE_EXTERNAL_STORAGE" };
    }

    // The header bar of the game scenes: title, BLE icons, exit button and the connection wait panel.
    public static GUI_Main_Base Header()
    {
        GameObject h = new GameObject("GUI_Main_Base");
        GUI_Main_Base b = h.AddComponent<GUI_Main_Base>();
        GameObject bar = Child(h, "title_bar");
        b._img_title = Add<Image>(bar, "icon");
        b._txt_title = Add<Text>(bar, "Text");
        // Eight title sprites, all null.
        b._sprites_title = new Sprite[8];
        b.iconBle_on = new[] { Child(h, "ble_on") };
        b.iconBle_off = new[] { Child(h, "ble_off") };
        b._button_exit = Child(h, "button_exit");
        b.waitForConnection = Add<GUI_WaitConnection>(h, "wait_connection");
        GameObject w = b.waitForConnection.gameObject;
        Serialized(b.waitForConnection, "image", Child(w, "image"), "successText", Child(w, "success"), "failText", Child(w, "fail"));
        // The wait panel starts hidden.
        w.SetActive(false);
        return b;
    }

    // scenes/MainMenu: the header (GUI_Main_Base) and the menu with its four robot panels, flag and logo.
    public static void MainMenu()
    {
        GUI_Main_Base b = Header();
        // bar is the title_bar, the parent of the icon.
        GameObject h = b.gameObject, bar = b._img_title.transform.parent.gameObject;
        bar.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(800f, 120f);
        AutoCenterButtonInfo a = bar.AddComponent<AutoCenterButtonInfo>();
        a.limit = (RectTransform)bar.transform;
        a.img = b._img_title;
        a.text = b._txt_title;
        Add<Image>(h, "flag").gameObject.AddComponent<Flag>();
        Add<Image>(h, "logo").gameObject.AddComponent<Logo>().directory = "logo";

        GameObject m = new GameObject("GUI_main_menu");
        GUI_main_menu menu = m.AddComponent<GUI_main_menu>();
        menu._animator_main = m.AddComponent<Animator>();
        menu._animator_main.controller = new AnimatorController("anim_enter_main").Trigger("remote_controller", "anim_enter_sel_controller")
            .Trigger("remote_controller_start", "anim_enter_sel_controller").Trigger("back", "anim_enter_main").Trigger("test_sound", "anim_test_sound")
            .Event("anim_enter_main", "PlaySlide").Event("anim_enter_sel_controller", "PlaySlide");
        menu._panel_robot = Child(m, "panel_robot");
        // There is one panel per robot, "sel robot_0" to "sel robot_3", each with robot/name/Text
        // and robot/image.
        for (int i = 0; i < 4; i++) {
            GameObject r = Child(Child(menu._panel_robot, "sel robot_" + i), "robot");
            Add<Text>(Child(r, "name"), "Text");
            Add<Image>(r, "image");
        }
        menu._logo_torvedor = Child(m, "logo_splash");
        // The splash logo starts hidden.
        menu._logo_torvedor.SetActive(false);
    }

    // [SerializeField] private fields, as the scene file sets them: pairs of field name and value.
    public static void Serialized(object o, params object[] pairs)
    {
        // pairs alternates field name and value and must have even length. Instance|NonPublic
        // finds only non-public fields, and of private ones only those declared on the object's
        // runtime type; a public field or a base class's private field yields null, and SetValue
        // then throws.
        for (int i = 0; i < pairs.Length; i += 2) o.GetType().GetField((string)pairs[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, pairs[i + 1]);
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject g = new GameObject(name);
        // With worldPositionStays false, the child keeps its local position, rotation and scale
        // under the new parent.
        g.transform.SetParent(parent.transform, false);
        return g;
    }

    public static T Add<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    // A popup: hidden, with the modal RawImage and the Animator SimplePopup reads, title, bodies, content and three buttons (OK, NO, YES).
    static T Popup<T>(GameObject parent, string name) where T : SimplePopup
    {
        GameObject g = Child(parent, name);
        // The popup is deactivated before the component is added, so its Awake waits until the
        // popup is first shown.
        g.SetActive(false);
        g.AddComponent<RawImage>();
        g.AddComponent<Animator>().controller = Closing("ClosedPopUp");
        T p = g.AddComponent<T>();
        p._txt_title = Add<Text>(g, "title");
        p._txt_body = Add<Text>(g, "body");
        p._txt_image_body = Add<Text>(g, "image_body");
        p._go_to_add = Child(g, "content");
        // Index 0 is OK, 1 is NO and 2 is YES.
        p._buttons = new List<Button> { Add<Button>(g, "ok"), Add<Button>(g, "no"), Add<Button>(g, "yes") };
        return p;
    }

    // The controller of a panel that closes: "close" plays the closing clip, whose end sends the method.
    static AnimatorController Closing(string method)
    {
        // It starts in "open"; the "close" trigger plays "close", which sends the method when it
        // ends.
        return new AnimatorController("open").Trigger("close", "close").Event("close", method);
    }

    static RobotDescription Robot(RobotType rt, bool arm, bool drive, bool ir0, bool ir1, bool pression, RobotDefinition[] learns, params RobotDefinition[] builds)
    {
        // Every robot gets an LED.
        return new RobotDescription { _rt = rt, _direct_drive_motor = drive, _arm_motors = arm, _ir_0 = ir0, _ir_1 = ir1, _pression = pression, _led = true, _learns = learns, _builds = builds };
    }

    static RobotDefinition Def(string id, string description, params string[] blocks)
    {
        // The image name is the lowercased id, so "DrawerBase" gives "drawerbase".
        return new RobotDefinition { _id_activity = id, _description = description, _image = id.ToLower(), _blocks = blocks };
    }

    static Localization.Store Store(string name, string codeStore, string codeLang, string codeFlag)
    {
        return new Localization.Store { name = name, codeStore = codeStore, codeLang = codeLang, codeFlag = codeFlag };
    }
}
