using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The mounting-instructions viewer (J16) and the rules it rests on.
    public class ViewerTests : EngineTest
    {
        /// <summary>
        /// Positions come from interpolation, so they are compared within 1e-4.
        /// </summary>
        static bool Near(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < 1e-4f; }

        // the menu's BUILD panel, the drawer and its base build
        static void OpenDrawerBase()
        {
            Scenes.MainMenu();
            GUI_main_menu.s_current.MoveTo("BUILD");
            GUI_main_menu.s_current.GoTo((int)RobotType.DRAWER);
            // OK picks the drawer's base build.
            SystemPopup.current.selp.SelectionInPopup((int)RESPONSE_POPUP.OK);
        }

        [Fact]
        public void BuildChoiceLoadsTheModelAndPlaysItsSteps()
        {
            OpenDrawerBase();
            Run(0.6f);
            Assert.Equal("DrawerBase", LoaderModelTimeline.MODEL_SELECTED);
            Assert.Equal("Viewer", SceneManager.GetActiveScene().name);
            var loading = Object.FindObjectOfType<GUI_Loading>();
            Run(1f);
            Assert.Equal(1f, LoaderModelTimeline.loadingProgress);
            // Unity's == null is also true for a destroyed object, so this passes once the loading
            // screen is gone.
            Assert.True(loading == null);
            PlayerModelTimeline player = PlayerModelTimeline.s_current;
            HUDPlayer hud = player.hud;
            Assert.True(hud.gameObject.activeSelf);
            Assert.Equal("00 /4", hud.step.text + " " + hud.totalStep.text);
            Assert.Equal(Localization.getTranslation("$756$").ToUpper(), GUI_Main_Base.s_current._txt_title.text);
            Transform root = player.transform.Find("root"), line1 = root.Find("root_1"), line2 = root.Find("root_2");
            // At step 00 only the last line is shown.
            Assert.True(line2.gameObject.activeSelf && !line1.gameObject.activeSelf);
            Assert.True(line1.Find("7001").GetComponent<MeshFilter>().sharedMesh.vertices.Length > 16);
            Transform cam = player.cameraActive.transform;
            Assert.True(Near(cam.position, new Vector3(0, 2, -4)));

            // Next: the camera moves to the step's pose, then the motor slides in along its out direction
            hud.next.onClick.Invoke();
            // Right after Next, the last line is hidden and the motor is not shown yet.
            Assert.False(line2.gameObject.activeSelf || line1.Find("motor").gameObject.activeSelf);
            Run(1.4f);
            Transform motor = line1.Find("motor");
            // At 1.4 s the motor is still sliding in from beyond its final x of 0.5.
            Assert.True(motor.localPosition.x > 0.5f && motor.localPosition.x < 0.7f);
            Assert.True(Near(cam.position, new Vector3(1, 1, -2)));
            Run(0.6f);
            Assert.True(Near(motor.localPosition, new Vector3(0.5f, 0, 0)) && line1.Find("base").gameObject.activeSelf);
            // The cable belongs to a later step, so it is hidden at step 1.
            Assert.False(line1.Find("7001").gameObject.activeSelf);
            Assert.Equal("01", hud.step.text);
            Assert.Equal("Motore", Object.FindObjectOfType<TooltipPiece>().description.text);
            SimplePopup light = SystemPopup.current.sp_light;
            Assert.True(SystemPopup.isOpen && light.gameObject.activeSelf);
            Assert.Equal(Localization.getTranslation("$780$"), light._txt_body.text);

            // Next fades the cable in, Prev goes back to step 1, the slider jumps to step 2
            hud.next.onClick.Invoke();
            Run(1.4f);
            Material cable = line1.Find("7001").GetComponent<PART>().material;
            // At 1.4 s the cable is part way through its fade.
            Assert.InRange(cable.color.a, 0.1f, 0.9f);
            Run(0.6f);
            Assert.Equal(1f, cable.color.a);
            Assert.True(line1.Find("7001").gameObject.activeSelf && Near(cam.position, new Vector3(-1, 1, -2)));
            // moving a point rebuilds the tube's mesh in place of the old one, which is destroyed
            MeshFilter tube = line1.Find("7001").GetComponent<MeshFilter>();
            Mesh old = tube.sharedMesh;
            // Moving a child point makes the tube rebuild on the next frame.
            tube.transform.GetChild(0).position += Vector3.up * 0.1f;
            Host.Frame(DT);
            Assert.True(old == null && tube.sharedMesh != null);
            // The collider uses the new mesh too.
            Assert.Same(tube.sharedMesh, tube.GetComponent<MeshCollider>().sharedMesh);
            hud.prev.onClick.Invoke();
            Run(2f);
            Assert.False(line1.Find("7001").gameObject.activeSelf);
            Assert.True(Near(cam.position, new Vector3(1, 1, -2)) && hud.step.text == "01");
            hud.slider.value = 2;
            Run(2f);
            Assert.True(line1.Find("7001").gameObject.activeSelf && hud.step.text == "02");

            // the end of a line fades it out with the "block completed" popup; Next then shows the next line
            hud.next.onClick.Invoke();
            Run(1f);
            Assert.False(line1.Find("base").gameObject.activeSelf || motor.gameObject.activeSelf);
            Assert.Equal(Localization.getTranslation("$020$").ToUpper(), light._txt_title.text);
            hud.next.onClick.Invoke();
            Run(2f);
            // Step numbers run on across lines, so 03 is the second line's first step.
            Assert.True(line2.gameObject.activeSelf && !line1.gameObject.activeSelf && hud.step.text == "03");
            Assert.True(line2.GetChild(1).gameObject.activeSelf && !line2.GetChild(2).gameObject.activeSelf);
            Assert.True(Near(line2.GetChild(1).localPosition, new Vector3(0, 0, 0.5f)) && Near(cam.position, new Vector3(-2, 1, 0)));

            // Restart shows the finished model again; Play then plays it from its first step
            hud.restart.onClick.Invoke();
            Run(1.2f);
            Assert.True(line2.gameObject.activeSelf && hud.step.text == "00");
            hud.play.onClick.Invoke();
            // Play moves to step 01 at once, before any time passes.
            Assert.Equal("01", hud.step.text);
            Run(1.2f);
            Assert.True(line1.gameObject.activeSelf && !line2.gameObject.activeSelf && !line1.Find("7001").gameObject.activeSelf);
            Assert.True(motor.gameObject.activeSelf && motor.localPosition.x > 0.5f);

            // Home: the back key leaves for the main menu
            Input.SetKey(KeyCode.Escape, true);
            Run(0.1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(player == null && GUI_main_menu.s_current != null);
        }

        // Every build of the start's robot descriptions, from the menu's BUILD: its model loads and the HUD shows.
        [Fact]
        public void EveryBuildReachesItsHud()
        {
            Scenes.MainMenu();
            foreach (var (robot, answer, build, steps) in new[] { (RobotType.DRAWER, RESPONSE_POPUP.OK, "DrawerBase", "/4"),
                (RobotType.DRAWER, RESPONSE_POPUP.SELECT_B, "DrawerAdvanced", "/2"), (RobotType.ELEVATOR, RESPONSE_POPUP.OK, "ElevatorBase", "/2"),
                (RobotType.ELEVATOR, RESPONSE_POPUP.SELECT_B, "ElevatorAdvanced", "/2"), (RobotType.ANALYZER, RESPONSE_POPUP.OK, "AnalyzerBase", "/2"),
                (RobotType.ANALYZER, RESPONSE_POPUP.SELECT_B, "AnalyzerAdvanced", "/2"), (RobotType.FREE, RESPONSE_POPUP.NONE, "Free", "/2") })
            {
                GUI_main_menu.s_current.MoveTo("BUILD");
                GUI_main_menu.s_current.GoTo((int)robot);
                // FREE asks no build choice.
                if (robot != RobotType.FREE) SystemPopup.current.selp.SelectionInPopup((int)answer);
                Run(1.6f);
                Assert.Equal(build, LoaderModelTimeline.MODEL_SELECTED);
                Assert.Equal(1f, LoaderModelTimeline.loadingProgress);
                HUDPlayer hud = PlayerModelTimeline.s_current.hud;
                Assert.True(hud.gameObject.activeSelf && Object.FindObjectOfType<GUI_Loading>() == null);
                Assert.Equal(steps, hud.totalStep.text);
                Input.SetKey(KeyCode.Escape, true);
                Run(0.1f);
                // The key is released so it does not stay held into the next build.
                Input.SetKey(KeyCode.Escape, false);
                Run(0.1f);
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            }
        }

        // One finger drags the orbit and stops it when it rests; two fingers pinch the zoom and stop it when one lifts.
        [Fact]
        public void DragAndPinchMoveTheCameraOnlyWhileTheFingersMove()
        {
            OpenDrawerBase();
            Run(1.6f);
            Transform cam = PlayerModelTimeline.s_current.cameraActive.transform;
            Touch At(float x, float y, TouchPhase phase) { return new Touch { position = new Vector2(x, y), phase = phase }; }

            // the camera reads INPUT's touches of the frame before
            Input.SetTouches(At(500, 500, TouchPhase.Began));
            Host.Frame(DT);
            Input.SetTouches(At(520, 500, TouchPhase.Moved));
            Host.Frame(DT);
            Input.SetTouches(At(540, 500, TouchPhase.Moved));
            Host.Frame(DT);
            // The finger rests, and the orbit must stop with it, with nothing carried on after.
            Input.SetTouches(At(540, 500, TouchPhase.Stationary));
            Host.Frame(DT);
            Vector3 moved = cam.position;
            Assert.False(Near(moved, new Vector3(0, 2, -4)));
            Run(0.5f);
            Assert.True(Near(cam.position, moved));
            Input.SetTouches(At(540, 500, TouchPhase.Ended));
            Host.Frame(DT);

            Input.SetTouches(At(400, 500, TouchPhase.Began), At(600, 500, TouchPhase.Began));
            Host.Frame(DT);
            Input.SetTouches(At(399, 500, TouchPhase.Moved), At(601, 500, TouchPhase.Moved));
            Host.Frame(DT);
            Input.SetTouches(At(398, 500, TouchPhase.Moved), At(602, 500, TouchPhase.Moved));
            Host.Frame(DT);
            // One finger lifting ends the pinch.
            Input.SetTouches(At(398, 500, TouchPhase.Stationary), At(602, 500, TouchPhase.Ended));
            Host.Frame(DT);
            Vector3 pinched = cam.position;
            Assert.False(Near(pinched, moved));
            Input.SetTouches(At(398, 500, TouchPhase.Stationary));
            Host.Frame(DT);
            // A finger coming back must not make the zoom jump.
            Input.SetTouches(At(398, 500, TouchPhase.Stationary), At(602, 500, TouchPhase.Began));
            Host.Frame(DT);
            Input.SetTouches(At(398, 500, TouchPhase.Stationary), At(602, 500, TouchPhase.Stationary));
            Run(0.5f);
            Assert.True(Near(cam.position, pinched));
            // No touches are left for later tests.
            Input.SetTouches();
        }

        // A line whose data file fails to load is left out; the model loads with the others.
        [Fact]
        public void ALineThatFailsToLoadIsLeftOut()
        {
            string assets = Path.Combine(persistent, "Assets");
            // The assets are copied, so the project list can be edited without touching the
            // source.
            foreach (string f in Directory.GetFiles(Host.assetsPath, "*", SearchOption.AllDirectories))
            {
                string to = assets + f.Substring(Host.assetsPath.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            string projects = Path.Combine(assets, "StreamingAssets", "Projects", "robot_projects.json");
            // line_3 goes between the other two lines, and its data fails to load.
            File.WriteAllText(projects, File.ReadAllText(projects).Replace("[\"line_1\", \"line_2\"]", "[\"line_1\", \"line_3\", \"line_2\"]"));
            Host.assetsPath = assets;
            OpenDrawerBase();
            Run(1.6f);
            Assert.Equal(1f, LoaderModelTimeline.loadingProgress);
            HUDPlayer hud = PlayerModelTimeline.s_current.hud;
            Assert.True(hud.gameObject.activeSelf && Object.FindObjectOfType<GUI_Loading>() == null);
            // The step count is the same as with the two good lines.
            Assert.Equal("/4", hud.totalStep.text);
            Transform root = PlayerModelTimeline.s_current.transform.Find("root");
            Assert.True(root.Find("root_3").gameObject.activeSelf && !root.Find("root_1").gameObject.activeSelf);
        }

        [Fact]
        public void StepPositionsSlideTraslatingPartsAndFadeFadingOnes()
        {
            var ml = new MountingLine { parts = new[] {
                new MountingLine.Part { id = 4, step = 0, visibility = 1f }, // its prefab is missing: no object
                new MountingLine.Part { id = 1, step = 0, direction = 2f, position = new Vector3(1, 0, 0), orientation = new Vector3(0, 90, 0), visibility = 1f },
                new MountingLine.Part { id = 2, step = 0, visibility = 0.8f, entrance = MountingLine.EntranceType.FADING },
                new MountingLine.Part { id = 3, step = 1, visibility = 1f } } };
            PART.currentMountingLine = ml;
            var root = new GameObject("root");
            var go = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                go[i] = new GameObject("p" + i);
                go[i].transform.SetParent(root.transform, false);
                go[i].AddComponent<PART>().InitializeParams(ml.parts[i + 1]);
            }
            PART fading = go[1].GetComponent<PART>();
            fading.material = new Material(Shader.Find("Standard"));
            fading.color = Color.white;
            // Maps the parts to the objects under the root.
            ml.UpdateIndices(root);

            // out direction: free axis z turned by the orientation (x), times direction, len 0.2, half way
            ml.UpdateStepPositions(0, 0.5f);
            Assert.True(Near(go[0].transform.localPosition, new Vector3(1.2f, 0, 0)));
            // Alpha is 0.8 × (1 - 0.5) = 0.4. The shader is swapped for the alpha one while the
            // part fades.
            Assert.Equal(0.4f, fading.material.color.a, 4);
            Assert.Equal("Teldevio/DefaultAlpha", fading.material.shader.name);
            ml.UpdateStepPositions(0, 0f);
            Assert.True(Near(go[0].transform.localPosition, new Vector3(1, 0, 0)));
            Assert.Equal(0.8f, fading.material.color.a, 4);
            ml.UpdateStepPositions(0, 1f);
            // At the step's end the fading part is hidden.
            Assert.False(go[1].activeSelf);
            Assert.True(go[0].activeSelf && go[2].activeSelf);
            ml.UpdateStepPositions(0, 1f, 0.2f, false);
            Assert.False(go[0].activeSelf);
            Assert.True(go[2].activeSelf);

            // fading a line out hides its shown parts and puts their alpha back, past a part not shown
            ml.UpdateStepPositions(0, 0f);
            // go[0] is hidden first: it is the part not shown.
            go[0].SetActive(false);
            ml.UpdateStepFadingOut(0.5f);
            // Half way out, the 0.8 alpha is at 0.4.
            Assert.Equal(0.4f, fading.material.color.a, 4);
            ml.UpdateStepFadingOut(1f);
            Assert.False(go[0].activeSelf || go[1].activeSelf || go[2].activeSelf);
            Assert.Equal(0.8f, fading.material.color.a, 4);
        }

        [Fact]
        public void BezierSplineInterpolatesFourPointsASegment()
        {
            var s = new BezierSpline();
            foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(3, 2, 0), new Vector3(4, 0, 0),
                new Vector3(4, 0, 0), new Vector3(5, -2, 0), new Vector3(7, -2, 0), new Vector3(8, 0, 0) }) s.Add(p);
            // Four points make one segment, so eight make two.
            Assert.Equal(2, s.NumSegments());
            Assert.True(Near(s.InterpolatePositions(0f), Vector3.zero));
            // The spline's parameter runs 0 to 1 over both segments. 0.25 is the first segment's
            // middle: (P0 + 3P1 + 3P2 + P3) / 8 = (2, 1.5, 0).
            Assert.True(Near(s.InterpolatePositions(0.25f), new Vector3(2, 1.5f, 0)));
            Assert.True(Near(s.InterpolatePositions(0.75f), new Vector3(6, -1.5f, 0)));
            // A parameter past 1 gives the last point.
            Assert.True(Near(s.InterpolatePositions(2f), new Vector3(8, 0, 0)));

            // on a straight segment of length 3 the tangent is 3 long: 1.5 forward is half way
            var line = new BezierSpline();
            for (int i = 0; i < 4; i++) line.Add(new Vector3(i, 0, 0));
            Assert.Equal(0.5f, line.GetPointForwardFrom(0f, 1.5f, 100), 3);
            // Going forward past the end is not clamped at 1.
            Assert.True(line.GetPointForwardFrom(0.9f, 1f, 100) > 1f);
        }
    }
}
