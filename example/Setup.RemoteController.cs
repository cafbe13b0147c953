using Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Setup
{
    // scenes/RemoteController: the header (title, BLE icons, wait panel, battery), the remote controller with its motor
    // panels, IR light, sound dropdown and list, LED buttons, debug motors, countdown and camera layer, the main camera.
    public static void RemoteController()
    {
        // This is the shared header, extended with a battery gauge.
        GameObject h = Header().gameObject;
        GameObject bat = Child(h, "battery");
        // These are private serialized fields, set by reflection.
        Serialized(bat.AddComponent<GUI_BatteryLevel>(), "batteryTop", Child(bat, "top"), "batteryBar1", Child(bat, "bar1"),
            "batteryBar2", Child(bat, "bar2"), "batteryBottom", Child(bat, "bottom"));

        GameObject g = new GameObject("GUI_remote_controller");
        GUI_remote_controller rc = g.AddComponent<GUI_remote_controller>();
        rc._debug = Child(g, "debug");
        rc._sensor_ir0 = Child(g, "sensor_ir0");
        Child(rc._sensor_ir0, "light");
        rc._sensor_ir1 = Child(g, "sensor_ir1");
        rc._move_motor = Child(g, "move_motor");
        // Each direction sends its vector on press and the negated vector on release: up sends
        // "0,1", then "0,-1".
        Hold<Button_Move>(rc._move_motor, "up", () => rc.ButtonMove("0,1"), () => rc.ButtonMove("0,-1"));
        Hold<Button_Move>(rc._move_motor, "down", () => rc.ButtonMove("0,-1"), () => rc.ButtonMove("0,1"));
        Hold<Button_Move>(rc._move_motor, "left", () => rc.ButtonMove("-1,0"), () => rc.ButtonMove("1,0"));
        Hold<Button_Move>(rc._move_motor, "right", () => rc.ButtonMove("1,0"), () => rc.ButtonMove("-1,0"));
        rc._arms_motor = Child(g, "arms_motor");
        // Both arm buttons send STOP on release.
        Hold<Button_Pinza>(rc._arms_motor, "up", () => rc.SendPinzaMotors((int)ARMS_MOVE.UP), () => rc.SendPinzaMotors((int)ARMS_MOVE.STOP));
        Hold<Button_Pinza>(rc._arms_motor, "down", () => rc.SendPinzaMotors((int)ARMS_MOVE.DOWN), () => rc.SendPinzaMotors((int)ARMS_MOVE.STOP));
        rc._generic_motor = Child(g, "generic_motor");
        for (int i = 0; i < 2; i++) {
            // Each pass needs a fresh copy, because a lambda capturing i would see its final value
            // 2, not 0 or 1.
            int id = i;
            Hold<Button_Move>(rc._generic_motor, "motor" + id + "_forward", () => rc.SingleMotorForward(id), () => rc.SingleMotorStop(id));
            Hold<Button_Move>(rc._generic_motor, "motor" + id + "_back", () => rc.SingleMotorBack(id), () => rc.SingleMotorStop(id));
        }
        rc._dp_sound = Add<Dropdown>(g, "dp_sound");
        // The new dropdown value is ignored; setActualSound is called on every change.
        rc._dp_sound.onValueChanged.AddListener(v => rc.setActualSound());
        GameObject select = Child(g, "select_sound");
        select.AddComponent<Animator>().controller = new AnimatorController("closed_selected").Trigger("open", "opened_selected").Trigger("close", "closed_selected");
        select.AddComponent<GUI_select_sound>();
        rc._sound_list = Child(g, "sound_list");
        // soundItem is the "sound_item" prefab from Prefabs, so Prefabs must have run first or it
        // is null.
        Serialized(rc._sound_list.AddComponent<GUI_SoundList>(), "soundItem", Resources.Load("sound_item"), "contentTransform", Child(rc._sound_list, "content").AddComponent<RectTransform>(),
            "listRect", Add<ScrollRect>(rc._sound_list, "scroll"), "arrowUp", Child(rc._sound_list, "up"), "arrowDown", Child(rc._sound_list, "down"),
            "listAnimator", rc._sound_list.AddComponent<Animator>());
        rc._btn_ledOn = Led(g, "led_on");
        rc._btn_ledSynch = Led(g, "led_synch");
        rc._btn_ledFlash = Led(g, "led_flash");
        debugMotors dm = Child(g, "debug_motors").AddComponent<debugMotors>();
        dm.single_motors = new singleDebugMotors[2];
        for (int i = 0; i < 2; i++) {
            dm.single_motors[i] = Child(dm.gameObject, "motor_" + i).AddComponent<singleDebugMotors>();
            dm.single_motors[i].img_value = Add<Image>(dm.single_motors[i].gameObject, "value");
            dm.single_motors[i].txt_value = Add<Text>(dm.single_motors[i].gameObject, "Text");
        }
        GUI_countdown cd = Child(g, "countdown").AddComponent<GUI_countdown>();
        cd._anim = cd.gameObject.AddComponent<Animator>();
        // The countdown's closing clip ends by sending EndCloseAnim.
        cd._anim.controller = Closing("EndCloseAnim");
        cd._tx_num = Add<Text>(cd.gameObject, "num");
        rc._btn_camera = Add<Button>(g, "camera").gameObject;
        rc._btn_photo = Add<Button>(g, "photo").gameObject;
        rc._btn_ico_camera = Child(g, "ico_camera");
        rc._panel_txt_sec = Child(g, "txt_sec");
        // Only the camera button is in this list; photo is not.
        rc._btns_disable_when_videocapturing = new[] { rc._btn_camera.GetComponent<Button>() };
        rc._bkg = Child(g, "bkg");
        rc._camera_layer = new GameObject("camera_layer");
        DeviceCameraController dc = rc._camera_layer.AddComponent<DeviceCameraController>();
        dc.image = Add<RawImage>(rc._camera_layer, "image");
        dc.imageFitter = dc.image.gameObject.AddComponent<AspectRatioFitter>();

        GameObject cam = new GameObject("Main Camera");
        cam.AddComponent<Camera>();
        rc.screenshot = cam.AddComponent<TakeCameraScreenshot>();
        rc.videoCapture = cam.AddComponent<Capture>();
    }

    // A held button wired as in the scene: onClick on press (and its repeats), onUp on release.
    static void Hold<T>(GameObject panel, string name, UnityAction press, UnityAction release) where T : Button_Move
    {
        // T must derive from Button_Move, so Button_Pinza is one.
        GameObject o = Child(panel, name);
        o.AddComponent<Button>();
        T m = o.AddComponent<T>();
        // Fresh events replace whatever the component had, so each button holds one press and one
        // release listener.
        m.onClick = new UnityEvent();
        m.onClick.AddListener(press);
        m.onUp = new UnityEvent();
        m.onUp.AddListener(release);
    }

    static Button Led(GameObject parent, string name)
    {
        Button b = Add<Button>(parent, name);
        Child(b.gameObject, "On");
        Child(b.gameObject, "Off");
        return b;
    }
}
