// TIMELINE/Viewer: the header, the timeline object (LoaderModelTimeline, PlayerModelTimeline), the camera with its orbit
// and focus, the light, INPUT, and the canvas: loading bar, HUD (slider, step counter, buttons) and a part tooltip.
using Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Setup
{
    // The part prefabs Projects/aliases.json names and the materials, blank placeholders; TooltipPrefab/motor gives the
    // motor's tooltip.
    static void ViewerPrefabs()
    {
        // Each part prefab holds only an empty MeshFilter and MeshRenderer.
        foreach (string path in new[] { "Parts/base", "Parts/motor", "Parts/wheel" })
        {
            GameObject part = Host.NewPrefab(path);
            part.AddComponent<MeshFilter>();
            part.AddComponent<MeshRenderer>();
        }
        // There is one Standard material per MaterialType name, registered at "Materials/<name>".
        foreach (string m in System.Enum.GetNames(typeof(PART.MaterialType))) Host.RegisterAsset("Materials/" + m, new Material(Shader.Find("Standard")));
        Host.RegisterAsset("BezierPointMat", new Material(Shader.Find("Standard")));
        TooltipInfo info = Host.NewPrefab("TooltipPrefab/motor").AddComponent<TooltipInfo>();
        info.info = "Motore";
        // This is a single sprite cut from a blank 64 by 32 texture, with its pivot at the centre.
        info.sprites = new[] { new TooltipInfo.MaterialSprite { image = Sprite.Create(new Texture2D(64, 32), new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f)) } };
    }

    public static void Viewer()
    {
        Header();

        GameObject cam = new GameObject("Main Camera");
        OrbitCamera orbit = cam.AddComponent<OrbitCamera>();
        orbit.Focus = new GameObject("Focus").transform;
        new GameObject("INPUT").AddComponent<INPUT>();
        GameObject t = new GameObject("Timeline");
        t.AddComponent<LoaderModelTimeline>();
        PlayerModelTimeline player = t.AddComponent<PlayerModelTimeline>();
        player.cameraActive = cam.AddComponent<Camera>();
        player.orbit = orbit;
        player.lightScene = new GameObject("Directional Light").AddComponent<Light>();

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        player.raycasterHUD = canvas.AddComponent<GraphicRaycaster>();
        GameObject g = Child(canvas, "HUD");
        HUDPlayer hud = player.hud = g.AddComponent<HUDPlayer>();
        hud.slider = Add<Slider>(g, "slider");
        // Dragging the slider calls DragSlider with the new value.
        hud.slider.onValueChanged.AddListener(player.DragSlider);
        hud.step = Add<Text>(g, "step");
        hud.totalStep = Add<Text>(g, "total_step");
        hud.next = HudButton(g, "next", player.PressNext);
        hud.prev = HudButton(g, "prev", player.PressPrev);
        hud.restart = HudButton(g, "restart", player.Restart);
        hud.play = HudButton(g, "play", player.PressPlay);
        hud.stop = HudButton(g, "stop", player.PressStop);
        hud.replay = HudButton(g, "replay", player.PressReplay);
        // The HUD gets no BLE icons, while the loading panel has one of each.
        hud.iconBleOn = new GameObject[0];
        hud.iconBleOff = new GameObject[0];
        // The HUD starts hidden; GUI_Loading holds it as HUD.
        g.SetActive(false);
        GUI_Loading loading = Add<GUI_Loading>(canvas, "Loading");
        loading.HUD = g;
        loading.loading = Add<Slider>(loading.gameObject, "bar");
        loading.iconBleOn = new[] { Child(loading.gameObject, "ble_on") };
        loading.iconBleOff = new[] { Child(loading.gameObject, "ble_off") };

        GameObject tip = Child(canvas, "TooltipPiece");
        tip.AddComponent<RectTransform>();
        TooltipPiece tp = tip.AddComponent<TooltipPiece>();
        tp.bkg = Add<Image>(tip, "bkg").rectTransform;
        tp.piece = Add<Image>(tip, "piece");
        tp.description = Add<Text>(tip, "description");
    }

    static Button HudButton(GameObject parent, string name, UnityAction call)
    {
        Button button = Add<Button>(parent, name);
        button.onClick.AddListener(call);
        return button;
    }
}
