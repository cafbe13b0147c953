// The block editor: scenes CreateFlowBlock and EditProcedure, and the scene objects of ActivityTutorial and ActivityProcedure.
//   EditorPrefabs(): the block prefabs "graphic_block/<name>" (Block.prefabName = name): start, in, gb_move, gb_turn, gb_arm,
//     gb_motor (MOTOR_1), gb_led, gb_sound, gb_condition (yellow), gb_setcondition (red, two cells), gb_diverter (blue, exits
//     0 and 1 then IN), gb_end, gb_procedure1..4; palette entries "Prefabs/<id>" (MoveButton, TurnButton, ArmButton,
//     MotorLineButton), "Prefabs/Led", "Prefabs/SoundButton"; "tooltip/cnt_<param>_tooltip" (one child per answer, e.g.
//     "move_up"); "line_rect", "slot_grid".
//   EditorScene(tutorial): the scene's objects; tutorial enables its BlockProgramTutorial (returned).
//   Tabs: "green" (loc_<i>: Actiono<id>), "pink" (led, sound<id>), "cyan" (P1..P4), "yellow" (condition, setcondition,
//     diverter, end). Tab buttons "tab_<id>" are tagged "Tab", the cyan and yellow entries "Element" (tutorial subjects).
using System;
using System.Linq;
using Game;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

public static partial class Setup
{
    /// <summary>
    /// IN slots get IN_MASK (2+4+16+64+128 = 214) and OUT slots get OUT_MASK (1+4+128+256 = 389);
    /// the two masks share only bits 4 and 128.
    /// </summary>
    const uint IN_MASK = 2 | 4 | 16 | 64 | 128, OUT_MASK = 1 | 4 | 128 | 256;

    static void EditorPrefabs()
    {
        // BlockGrid loads this prefab and "in" as its startPrefab and INPrefab, so both must exist
        // before an editor scene is built.
        StartBlock("start").tag = "Start";
        StartBlock("in").tag = "Start"; // the tutorial disables the "Start"-tagged block: IN in ActivityProcedure
        PaletteEntry("MoveButton", Action("gb_move", GraphicBlockType.MOVE, GB_ParameterType.MOVE, typeof(MoveLogic), "up", "down", "stop"));
        PaletteEntry("TurnButton", Action("gb_turn", GraphicBlockType.TURN, GB_ParameterType.TURN, typeof(TurnLogic), "right", "left", "stop"));
        PaletteEntry("ArmButton", Action("gb_arm", GraphicBlockType.ARM, GB_ParameterType.ARM, typeof(MotorLogic), "up", "down", "stop"));
        PaletteEntry("MotorLineButton", Action("gb_motor", GraphicBlockType.MOTOR_1, GB_ParameterType.ROTATION, typeof(MotorLogic), "right", "left", "stop"));
        PaletteEntry("Led", Action("gb_led", GraphicBlockType.LED, GB_ParameterType.LED, typeof(LedLogic), "fix", "flash", "alt"));
        // The sound block passes the enum's default value as its type, and only its palette entry
        // gets a "title" Text.
        GameObject s = PaletteEntry("SoundButton", Action("gb_sound", default, GB_ParameterType.PLAYSOUND, typeof(SoundLogic), "once", "loop"));
        // This lookup works because PaletteEntry has already added the DraggableInstantiator.
        s.GetComponent<DraggableInstantiator>()._title = Add<Text>(s, "title");
        Condition();
        SetCondition();
        Diverter();
        // The end block has a single IN slot at (0, 2), no OUT and no GraphicBlock component.
        Slot(Block<BloccoEnd>("gb_end", typeof(LinkLogic)), LinkType.IN, 0, 2);
        for (int n = 1; n <= 4; n++) Procedure(n);
        // The tooltip name comes from the text before the first underscore, so
        // "move_up/move_down/move_stop" makes "tooltip/cnt_move_tooltip" with three buttons in
        // this order.
        foreach (string p in new[] { "move_up/move_down/move_stop", "turn_right/turn_left/turn_stop", "arm_up/arm_down/arm_stop",
            "rotation_right/rotation_left/rotation_stop", "led_fix/led_flash/led_alt", "playsound_once/playsound_loop", "active_on/active_off" })
            Tooltip<UIButtomTooltip>(p.Split('/'));
        // The controller tooltip has four buttons, ending with timer; the diverter one has three.
        UIControllerTooltip c = Tooltip<UIControllerTooltip>("controller_ir1", "controller_ir2", "controller_pression", "controller_timer");
        UIControllerTooltip d = Tooltip<UIControllerTooltip>("controllerdiv_ir1", "controllerdiv_ir2", "controllerdiv_pression");
        foreach (UIControllerTooltip t in new[] { c, d }) {
            // GetComponentsInChildren lists buttons in hierarchy order and the tooltip root holds
            // only an Image, so b[0], b[1] and b[2] are ir1, ir2 and pression; the timer button is
            // bound to no field.
            Button[] b = t.GetComponentsInChildren<Button>();
            t._ir1 = b[0]; t._ir2 = b[1]; t._pression = b[2];
        }
        Host.NewPrefab("line_rect").AddComponent<Image>();
        GameObject slot = Host.NewPrefab("slot_grid");
        slot.AddComponent<Image>();
        slot.AddComponent<GridSlot>();
    }

    public static BlockProgramTutorial EditorScene(bool tutorial = false)
    {
        GameObject canvas = new GameObject("Canvas");
        Canvas cv = canvas.AddComponent<Canvas>();
        // The canvas centre sits at half of 1920 by 1080, so a Rect placed at (960, 540) lands on
        // the screen centre.
        canvas.transform.position = new Vector3(960f, 540f, 0f);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);

        GameObject lines = new GameObject("LinesBuilder");
        LinesBuilder lb = lines.AddComponent<LinesBuilder>();
        // The line template is a child of LinesBuilder, outside the canvas; only its size is set
        // here.
        lb.templateQuad = Add<CustomRawImage>(lines, "quad").gameObject;
        lb.templateQuad.GetComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);

        GameObject scroll = Rect(canvas, "GridScroll", 960f, 700f);
        ScrollRect sr = scroll.AddComponent<ScrollRect>();
        PinchZoom pz = scroll.AddComponent<PinchZoom>();
        pz.canvas = cv;
        pz.zoomSpeed = 0.001f;
        GameObject content = Rect(scroll, "Content", 960f, 700f);
        sr.content = (RectTransform)content.transform;
        GameObject g = Rect(content, "Grid", 960f, 700f);
        g.AddComponent<RawImage>().material = new Material(Shader.Find("MEC/Grid"));
        BlockGrid grid = g.AddComponent<BlockGrid>();
        grid.gridRect = sr;
        // Prefab returns null when nothing is registered under the path, so Prefabs must run
        // before this scene is built.
        grid.startPrefab = Prefab("graphic_block/start");
        grid.INPrefab = Prefab("graphic_block/in");
        // The lines container is a child of the grid, so lines scroll and zoom with the blocks.
        lb.linesContainer = Rect(g, "Lines", 960f, 700f);

        GameObject crea = Rect(canvas, "GUI_Crea", 960f, 540f);
        // It starts in TabAnim; setting delete_mode true leads to tab_closed, and close_delete
        // leads back.
        crea.AddComponent<Animator>().controller = new AnimatorController("TabAnim").Bool("delete_mode", true, "tab_closed").Trigger("close_delete", "TabAnim");
        GUI_Crea gc = crea.AddComponent<GUI_Crea>();
        Child(crea, "TEMP_PARENT").AddComponent<RectTransform>();
        gc.play = Add<Button>(crea, "button_play");
        gc.play.tag = "ButtonPlay";
        Add<MaskedImage>(gc.play.gameObject, "icon");
        gc.stop = Add<Button>(crea, "button_stop");
        // Only play is visible at first; stop starts hidden.
        gc.stop.gameObject.SetActive(false);
        gc.rubber = Add<Button>(crea, "button_rubber");
        gc.pencil = Add<Button>(crea, "button_pencil");
        gc.save = Add<Button>(crea, "button_save");
        gc.load = Add<Button>(crea, "button_load");
        gc._img_title = Add<Image>(crea, "title");
        Serialized(gc, "_grid_anim", scroll.AddComponent<Animator>());

        GameObject tabs = Rect(canvas, "Tabs", 960f, 150f);
        ((RectTransform)tabs.transform).sizeDelta = new Vector2(1920f, 300f);
        GUI_TabManager tm = tabs.AddComponent<GUI_TabManager>();
        tm._img_line = Add<Image>(tabs, "line");
        tm._grid = g.transform;
        tm._canvas = tm._canvasGrid = cv;
        tm._button_play = gc.play.gameObject;
        // Green gets six empty loc_ slots and is the only panel shown; cyan and yellow start empty
        // and are filled below. Indices 2 and 3 of this array are read on the next line.
        tm._single_tabs = new[] { Tab(tabs, "green", 6, true), Tab(tabs, "pink", 4, false), Tab(tabs, "cyan", 0, false), Tab(tabs, "yellow", 0, false) };
        GameObject cyan = tm._single_tabs[2]._cnt, yellow = tm._single_tabs[3]._cnt;
        for (int n = 1; n <= 4; n++) {
            // Each pass adds two children, the entry and its _disabled image, so Entry places P1
            // at x 200, P2 at 500, P3 at 800 and P4 at 1100.
            Add<Text>(Entry(cyan, "P" + n, "graphic_block/gb_procedure" + n, g), "label");
            Add<Image>(cyan, "P" + n + "_disabled");
        }
        // These add one child each: condition at 200, setcondition at 350, diverter at 500, end at
        // 650.
        foreach (string n in new[] { "condition", "setcondition", "diverter", "end" }) Entry(yellow, n, "graphic_block/gb_" + n, g);

        GameObject tip = Rect(canvas, "UITooltip", 960f, 540f);
        tip.AddComponent<Animator>().controller = new AnimatorController("hideTooltip").Event("UiToolTip_close", "EndClose");
        UITooltip ut = tip.AddComponent<UITooltip>();
        ut._canvas = cv;
        foreach (string n in new[] { "pointer_up", "pointer_down", "bkg" }) Add<Image>(tip, n);
        Add<Button>(tip, "no_click");
        ut._content = Rect(tip, "content", 960f, 540f);

        TutorialTooltip tt = Rect(canvas, "TutorialTooltip", 960f, 1000f).AddComponent<TutorialTooltip>();
        tt.bkg = Add<Image>(tt.gameObject, "bkg").rectTransform;
        Add<Text>(tt.gameObject, "Text");
        tt.time = 0.3f;

        GUI_Main_Base b = Header();
        b.procedureField = Add<InputField>(b.gameObject, "procedure_name");

        new GameObject("SchemeSerializer").AddComponent<SchemeSerializer>().gridRaycaster = canvas.AddComponent<GraphicRaycaster>();
        new GameObject("LogicBlockManager").AddComponent<LogicBlockManager>();
        BlockProgramTutorial bpt = new GameObject("BlockProgramTutorial").AddComponent<BlockProgramTutorial>();
        bpt.curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1.1f));
        // The component is always created so the scene holds it, but it is enabled only when
        // tutorial is true, never for the two editor scenes Start registers.
        bpt.enabled = tutorial;
        return bpt;
    }

    static GameObject Rect(GameObject parent, string name, float x, float y)
    {
        GameObject o = Child(parent, name);
        // Adding RectTransform replaces the plain Transform, so o.transform is a RectTransform
        // afterwards, as the casts elsewhere need.
        o.AddComponent<RectTransform>();
        // This sets the world position after parenting, so x and y are screen coordinates, not
        // offsets from the parent.
        o.transform.position = new Vector3(x, y, 0f);
        return o;
    }

    static GameObject Prefab(string path) { return (GameObject)Resources.Load(path, typeof(GameObject)); }

    // A tab: its button, and its content "_cnt" (with n empty loc_<i>) under a ScrollRect grandparent that is shown or hidden.
    static SingleTab Tab(GameObject tabs, string id, int n, bool shown)
    {
        GameObject btn = Rect(tabs, "tab_" + id, 960f, 280f);
        btn.tag = "Tab";
        btn.AddComponent<Animator>();
        btn.AddComponent<Button>();
        GameObject panel = Rect(tabs, "panel_" + id, 960f, 150f);
        ScrollRect sr = panel.AddComponent<ScrollRect>();
        sr.vertical = false;
        GameObject cnt = Rect(Rect(panel, "Viewport", 960f, 150f), "Content", 960f, 150f);
        sr.content = (RectTransform)cnt.transform;
        // loc_i sits at 200 + 150·i: loc_0 at 200, and loc_5, the last green one, at 950.
        for (int i = 0; i < n; i++) Rect(cnt, "loc_" + i, 200f + 150f * i, 150f);
        // This hides the panel, not the button, so every tab button stays visible.
        panel.SetActive(shown);
        return new SingleTab { id = id, _btn = btn.AddComponent<GUI_TabButton>(), _cnt = cnt, _color = Color.green };
    }

    // A palette entry in the scene (cyan and yellow tabs), its block wired in the inspector.
    static GameObject Entry(GameObject cnt, string name, string block, GameObject grid)
    {
        // The x follows the children already there, so entries must be added in display order.
        GameObject e = Rect(cnt, name, 200f + 150f * cnt.transform.childCount, 150f);
        e.tag = "Element";
        e.AddComponent<Image>();
        DraggableInstantiator di = e.AddComponent<DraggableInstantiator>();
        di.itemToIntantiate = Prefab(block).GetComponent<DraggableItem>();
        // Spawned blocks are parented to the grid transform.
        di.parent = grid.transform;
        e.AddComponent<TutorialObject>();
        return e;
    }

    // A palette entry prefab "Prefabs/<id>" that spawns the block.
    static GameObject PaletteEntry(string id, GameObject block)
    {
        GameObject e = Host.NewPrefab("Prefabs/" + id);
        e.AddComponent<Image>();
        e.AddComponent<DraggableInstantiator>().itemToIntantiate = block.GetComponent<DraggableItem>();
        e.AddComponent<TutorialObject>();
        return e;
    }

    static GameObject Block<T>(string name, params Type[] components) where T : Block
    {
        GameObject g = Host.NewPrefab("graphic_block/" + name);
        g.AddComponent<RawImage>().rectTransform.sizeDelta = new Vector2(250f, 250f);
        // prefabName is the bare name, without the "graphic_block/" folder.
        g.AddComponent<T>().prefabName = name;
        // Extra components are added after the block component, in argument order.
        foreach (Type t in components) g.AddComponent(t);
        return g;
    }

    // A LinkSlot child at (x, y) in path sub-cells; an IN takes the blocks that lead into it, an OUT those it leads to.
    static GameObject Slot(GameObject block, LinkType type, float x, float y)
    {
        // Every OUT child is named "out", so a block with two exits has two children of the same
        // name.
        GameObject s = Child(block, type == LinkType.IN ? "in" : "out");
        s.AddComponent<RawImage>().rectTransform.sizeDelta = new Vector2(40f, 40f);
        LinkSlot l = s.AddComponent<LinkSlot>();
        l.linkType = type;
        // This is the LinkSlot's own field, in path sub-cells; the transform is left at the
        // origin.
        l.localPosition = new Vector2(x, y);
        l.compatibility = type == LinkType.IN ? IN_MASK : OUT_MASK;
        return s;
    }

    static GameObject Cmd(GameObject block, string name) { return Add<Button>(block, "cmd_" + name).gameObject; }

    static T Graphic<T>(GameObject block, params GB_ParameterType[] parameters) where T : GraphicBlock
    {
        T gb = block.AddComponent<T>();
        gb._parameters = parameters.ToList();
        // There are no default parameter values, and a block made with no parameters gets an empty
        // list.
        gb._default_params = new string[0];
        return gb;
    }

    static GameObject StartBlock(string name)
    {
        // The start blocks have two OUT slots, at (2, 0) and (2, 4), and no IN.
        GameObject g = Block<BloccoStart>(name, typeof(LinkLogic));
        Slot(g, LinkType.OUT, 2, 0);
        Slot(g, LinkType.OUT, 2, 4);
        return g;
    }

    // A green block: its IN slot, the placeholder "cmd_<param>" and one "cmd_<param>_<value>" per choice.
    static GameObject Action(string name, GraphicBlockType type, GB_ParameterType param, Type logic, params string[] values)
    {
        GameObject g = Block<BloccoVerde>(name, logic);
        Slot(g, LinkType.IN, 0, 2);
        // The lowercase enum name names the children: MOVE gives cmd_move plus cmd_move_up,
        // cmd_move_down and cmd_move_stop, the same words as the tooltip answers.
        string p = param.ToString().ToLower();
        // Only PLAYSOUND gets a GBSoundBlock, which this assignment requires to be a
        // GBActionBlock.
        GBActionBlock gb = param == GB_ParameterType.PLAYSOUND ? Graphic<GBSoundBlock>(g, param) : Graphic<GBActionBlock>(g, param);
        gb._graphic_block_type = type;
        gb.ph_params1 = Cmd(g, p);
        gb.gobjs_params1 = values.Select(v => Cmd(g, p + "_" + v)).ToArray();
        if (gb is GBSoundBlock sb) sb._txt_name_sound = Add<Text>(g, "name");
        return g;
    }

    static void Condition()
    {
        GameObject g = Block<BloccoGiallo>("gb_condition", typeof(ConditionLogic));
        GBConditionBlock gb = Graphic<GBConditionBlock>(g, GB_ParameterType.CONTROLLER);
        // The condition block's only slot is this OUT at (4, 2), kept as its exit link.
        gb._exit_link = Slot(g, LinkType.OUT, 4, 2);
        Cmd(g, "controller");
        // There are four controllers here, timer included; the diverter offers only three.
        gb._gobjs_conditions = new[] { "ir1", "ir2", "pression", "timer" }.Select(v => Cmd(g, "controller_" + v)).ToArray();
        gb._go_acive_empty = Cmd(g, "active");
        gb._gobjs_active = new[] { Cmd(g, "active_on"), Cmd(g, "active_off") };
        gb._select_loop = Add<InputField>(g, "seconds");
        gb._txt_sec = Add<Text>(g, "sec");
    }

    static void SetCondition()
    {
        GameObject g = Block<BloccoRosso>("gb_setcondition", typeof(ConditionLogic));
        Slot(g, LinkType.OUT, 4, 2);
        GBSetConditionBlock gb = Graphic<GBSetConditionBlock>(g, GB_ParameterType.CONTROLLER, GB_ParameterType.CONTROLLER);
        gb._gobjs_condition = new[] { Child(g, "condition_place_1"), Child(g, "condition_place_2") };
        // The second place sits one block height (250) below the first, which gives the red block
        // its two cells.
        gb._gobjs_condition[1].transform.localPosition = new Vector3(0f, -250f, 0f);
        gb._gb_condition_blocks = new System.Collections.Generic.List<GBConditionBlock>();
        gb._rt_icon = Add<Image>(g, "icon").rectTransform;
    }

    static void Diverter()
    {
        // There is no logic component. The child order is out (4, 1), out (4, 3), then in (0, 2),
        // and _exits keeps the two OUTs as exits 0 and 1.
        GameObject g = Block<BloccoBlu_SX>("gb_diverter");
        GBDiverterBlock gb = Graphic<GBDiverterBlock>(g, GB_ParameterType.CONTROLLERDIV);
        gb._exits = new[] { Slot(g, LinkType.OUT, 4, 1), Slot(g, LinkType.OUT, 4, 3) };
        Slot(g, LinkType.IN, 0, 2);
        Cmd(g, "controllerdiv");
        gb._gobjs_controller = new[] { "ir1", "ir2", "pression" }.Select(v => Cmd(g, "controllerdiv_" + v)).ToArray();
        gb._exits_img = new GameObject[0];
        gb._other_bkg = Child(g, "bkg");
        gb._select_counter = Add<InputField>(g, "counter");
        gb._cmd_exit = Cmd(g, "exit");
        gb._txt_exit = Add<Text>(gb._cmd_exit, "Text");
    }

    static void Procedure(int n)
    {
        GameObject g = Block<BloccoProcedura>("gb_procedure" + n, typeof(ProcedureLogicManager));
        Slot(g, LinkType.IN, 0, 2);
        Slot(g, LinkType.OUT, 4, 2);
        GBProcedureBlock gb = Graphic<GBProcedureBlock>(g);
        // gb_procedure1 to gb_procedure4 get ids 0 to 3.
        gb.idProcedure = n - 1;
        gb.gobjsParams = new[] { Add<Text>(g, "label").gameObject };
    }

    // "tooltip/cnt_<param>_tooltip": a button per answer, the param being the answers' prefix.
    static T Tooltip<T>(params string[] answers) where T : UIButtomTooltip
    {
        // answers must hold at least one entry; "controllerdiv_ir1" yields
        // "tooltip/cnt_controllerdiv_tooltip".
        GameObject t = Host.NewPrefab("tooltip/cnt_" + answers[0].Split('_')[0] + "_tooltip");
        t.AddComponent<Image>().rectTransform.sizeDelta = new Vector2(300f, 100f);
        // Buttons are created in answer order, which the controller wiring in EditorPrefabs
        // indexes by position.
        foreach (string a in answers) Add<Button>(t, a);
        return t.AddComponent<T>();
    }
}
