using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TORDAZA;
using Game;

public class PlayerModelTimeline : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance awoken is the one used.
    /// </summary>
    public static PlayerModelTimeline s_current;	//only one reference
    private enum STATE_PLAYBACK
    {
        STOP,
        PLAY,
        PLAY_ONE_STEP,
        END_PLAY,
        PAUSE
    }

    #region PUBLIC_FIELD
    public Light lightScene;
    public OrbitCamera orbit;
    public Camera cameraActive;
    [Space(5)]
    public HUDPlayer hud;
    public GraphicRaycaster raycasterHUD;
    #endregion

    #region PRIVATE_FIELD
    private STATE_PLAYBACK state = STATE_PLAYBACK.STOP;
    private LoaderModelTimeline timeline;

    /// <summary>
    /// Stays -1 until the timeline has been initialised.
    /// </summary>
    int _currentStepIndex = -1;
    Timer stepMove = new Timer();
    Timer stepFadingOut = new Timer();
    Timer cameraMove = new Timer();

    Vector3 cameraToPos;
    Vector3 cameraToRot;

    Vector3 startCameraToPos;
    Vector3 startCameraToRot;

    bool callbackSliderEnabled = false;
    #endregion

    #region MONOBEHAVIOUR
    private void Awake()
    {
        s_current = this;
    }
    private void Start()
    {
        timeline = GetComponent<LoaderModelTimeline>();
        timeline.modelTimelineInitialized = ModelTimelineInitialized;
        timeline.LoadTimeline();
    }
    private void Update()
    {
        if (UpdateFadingOut()) return;

        if (state == STATE_PLAYBACK.PLAY ||
            state == STATE_PLAYBACK.PLAY_ONE_STEP ||
            state == STATE_PLAYBACK.END_PLAY)
            UpdateStepPlayback();

        UpdateCameraMovement();
    }
    private void LateUpdate()
    {
        // Slider events are ignored until the end of the frame in which a step was set, so the HUD
        // updating the slider does not re-enter DragSlider.
        callbackSliderEnabled = true;
    }
    #endregion

    #region TIMELINE_CALLBACK
    private void ModelTimelineInitialized()
    {
        startCameraToPos = timeline.startCameraPosition;
        startCameraToRot = timeline.startCameraRotation;
        cameraActive.transform.position = startCameraToPos;
        cameraActive.transform.eulerAngles = startCameraToRot;

        _currentStepIndex = 0;
        callbackSliderEnabled = false;
        hud.SetStepNum(timeline.steps_num);
        orbit.Init();
    }
    #endregion

    #region INTERFACE
    public static void GotoHome() { s_current.Home(); }
    public void Home()
    {
        SystemPopup.CloseSimplePopUp();
        Sounds.PlayClip("Cancel");
        SceneManager.LoadScene("scenes/MainMenu");
    }
    #endregion

    #region STEP_PLAYBACK
    void UpdateStepPlayback()
    {
        // A step only advances once the camera move has ended; otherwise the camera move toward
        // the step's view is started first.
        if (cameraMove.ended)
        {
            // Continuous play runs the step timer at double speed, so a 0.8 s step takes 0.4 s;
            // single-step playback runs at normal speed.
            float timeStep = state == STATE_PLAYBACK.PLAY_ONE_STEP ? Time.deltaTime : Time.deltaTime * 2;
            if (stepMove.Update(timeStep))
            {
                PlaySoundBuild();
                if (_currentStepIndex >= 0)
                    timeline.UpdateStepPositions(_currentStepIndex, 0f, 0.2f);
                cameraMove.ForceEnd();
                stepMove.ForceEnd();
                if (state == STATE_PLAYBACK.PLAY_ONE_STEP || state == STATE_PLAYBACK.END_PLAY)
                    {
                    state = STATE_PLAYBACK.STOP;
                    timeline.OpenPopupEndStep(_currentStepIndex);
                    }
                else PlayNextStep();
            }
            else
            if (stepMove.ended) state = STATE_PLAYBACK.STOP; 
            else if (_currentStepIndex >= 0)
                timeline.UpdateStepPositions(_currentStepIndex, (1f - stepMove.progress), 0.2f);
        }
        else if (_currentStepIndex >= 0 && !cameraMove.running)
        {
            MountingLine.Step ms = timeline.step(_currentStepIndex);
            StartAnimationStep(ms.cam_pos, ms.cam_rot, ms.cam_type);
            StartAnimationCamera(ms.cam_pos, ms.cam_rot, ms.cam_type, 1f);
        }
    }
    void UpdateCameraMovement()
    {
        Transform camTransform = cameraActive.transform;
        lightScene.transform.eulerAngles = camTransform.eulerAngles;
        if (!cameraMove.running) return;

        cameraMove.Update();
        // Lerping from the current position with a growing progress eases in, and reaches the
        // target when progress is 1.
        camTransform.position = Vector3.Lerp(camTransform.position, cameraToPos, cameraMove.progress);
        
        Vector3 fromRot = OrbitCamera.FixVector3RotationCamera(cameraToRot, cameraActive.transform.localEulerAngles);
        camTransform.localEulerAngles = Vector3.Lerp(fromRot, cameraToRot, cameraMove.progress);

        if (cameraMove.ended && !orbit.enabled) orbit.Init();
    }
    #endregion

    #region CAMERA_MOVEMENT
    //NOTE: orari differenti se si ruota in orario o antiorario
    void SetCamera(Vector3 pos, Vector3 rot, MountingLine.CameraType camtype)
    {
        cameraToPos = pos;
        cameraToRot = rot;
        cameraToRot = OrbitCamera.FixVector3RotationCamera(cameraActive.transform.localEulerAngles, cameraToRot);
    }
    public void StartAnimationStep(Vector3 pos, Vector3 rot, MountingLine.CameraType camtype)
    {
        SetCamera(pos, rot, camtype);
        stepMove.Start(0.8f);
    }
    public void StartAnimationCamera(Vector3 pos, Vector3 rot, MountingLine.CameraType camtype = MountingLine.CameraType.LINEAR, float time = 1)
    {
        SetCamera(pos, rot, camtype);
        cameraMove.Start(time);
        // Orbit control stays off during camera animation, except in continuous play.
        if (state != STATE_PLAYBACK.PLAY) orbit.enabled = false;
    }
    #endregion

    #region PLAYERCONTROL_PLAY_PAUSE_STOP
    // Restart player set initial state
    public void Restart()
    {
        SystemPopup.CloseSimplePopUp();
        TooltipPiece.Close();

        Sounds.PlayClip ("Cancel");
        timeline.Restart();
        callbackSliderEnabled = false;
        _currentStepIndex = 0;
        StartAnimationCamera(startCameraToPos, startCameraToRot);
        hud.SetStep(0);
        hud.Hide();
        state = STATE_PLAYBACK.STOP;
    }
    // Play step and stop
    public void PressNext()
    {
        Sounds.PlayClip("Button");
        Stop();
        PlayNextStep();
        timeline.OpenPopupStartStep (_currentStepIndex - 1);
    }
    void PlayNextStep()
    {
        // Indexes run from 0 to steps_num. Reaching steps_num stops playback, and Next from there
        // wraps to step 1 unless in continuous play.
        if (_currentStepIndex <= timeline.steps_num - 1)
        {
            _currentStepIndex++;
            PlayOneStep();
            if (_currentStepIndex > timeline.steps_num - 1) Stop();
        }
        else if (state != STATE_PLAYBACK.PLAY)
        {
            _currentStepIndex = 1;
            PlayOneStep();
        }
        else
        {
            state = STATE_PLAYBACK.STOP;
            hud.Hide();
        }
    }
    public void PressPrev()
    {
        Stop();       
        Sounds.PlayClip("Cancel");
        if (_currentStepIndex > 1)
        {
            // When a fade or popup is active, the fade already stepped the index back.
            if (!fadingPartEnded) _currentStepIndex--;
            PlayOneStep();
        }
        else Restart();
    }
    public void PressReplay()
    {
        SystemPopup.CloseSimplePopUp();
        stepFadingOut.ForceEnd();
        Stop();
        Sounds.PlayClip("Button");
        PlayOneStep(false);
        //ensure restart camera position
        float distance = (cameraToPos - cameraActive.transform.position).magnitude;
        // A near-zero move still restarts the camera timer, so the end-of-move orbit handling
        // runs.
        if (distance < 0.01f) cameraMove.Start(0.01f);
        timeline.OpenPopupStartStep(_currentStepIndex - 1);
    }
    public void PressPlay()
    {
        // At the last step Play restarts instead.
        if (_currentStepIndex == timeline.steps_num)
        {
            Restart();
            return;
        }
        SystemPopup.CloseSimplePopUp();
        stepFadingOut.ForceEnd();
        Sounds.PlayClip("Button");
        TooltipPiece.Close();
        hud.Play();
        Vector3 lineStartPosition = timeline.currentStartCameraPosition;
        float distance = (lineStartPosition - cameraActive.transform.position).magnitude;
        if (state == STATE_PLAYBACK.STOP)
        {
            _currentStepIndex++;
            callbackSliderEnabled = false;
            SetStep(_currentStepIndex);
            StartAnimationStep(cameraActive.transform.position, cameraActive.transform.eulerAngles, MountingLine.CameraType.LINEAR);
        }
        StartAnimationCamera(lineStartPosition, timeline.currentStartCameraRotation, MountingLine.CameraType.LINEAR, distance < 0.01f ? 0.01f : 1);
        state = STATE_PLAYBACK.PLAY;
    }
    public void PressStop()
    {
        Sounds.PlayClip("Button");
        Stop();
    }
    void Stop()
    {
        hud.Stop();
        state = STATE_PLAYBACK.END_PLAY;
    }
    #endregion

    #region USER_INTERFACE
    //NOTE: il controllo di _currentStepIndex==steps_num e' effettuata come workaraound aggiunto in hudplayer all inizio del DragSlider
    public void DragSlider(float num)
    {
        if (!callbackSliderEnabled) return;
        callbackSliderEnabled = false;
        Stop();
        _currentStepIndex = (int)num;
        // Slider position 0 is treated as step 1.
        if (_currentStepIndex == 0) _currentStepIndex++;    //NOTE: questo da problemi + avanti se passiamo at last step , poi torniamo indietro il bottone stop e ripiay non funziona
        PlayOneStep(true, true);
    }
    //NOTE: gestisce la cancellazione della parte dello step corrente NO dello step precedente
    // questo per la corretta animazione nello step di cancellazione/fade parte
    //NOTE: dragSlider parametro per impedire isolamento nello step nel quale viene rimossa una parte
    public void PlayOneStep(bool tooltip = true, bool dragSlider = false)
    {
        if (state == STATE_PLAYBACK.PLAY)
        {
            SystemPopup.CloseSimplePopUp();
            int oldLine = timeline.currentPart;
            SetStep(_currentStepIndex);
            StartAnimationStep(cameraActive.transform.position, cameraActive.transform.eulerAngles, MountingLine.CameraType.LINEAR);
            if (oldLine != timeline.currentPart)
            {
                orbit.enabled = false;
                StartAnimationCamera(timeline.currentStartCameraPosition, timeline.currentStartCameraRotation);
            }
            else StartAnimationCamera(cameraActive.transform.position, cameraActive.transform.eulerAngles, MountingLine.CameraType.LINEAR, 0.01f);
        }
        else if (!dragSlider && timeline.thisStepChangePart(_currentStepIndex) && !fadingPartEnded)
        {
            // StartFadingOut() is only avaible from single step play forward and not from dragslider
            StartFadingOut();
            return;
        }
        else
        {
            SystemPopup.CloseSimplePopUp();
            SetStep(_currentStepIndex);
            if (tooltip) timeline.Tooltip(_currentStepIndex);
            MountingLine.Step ms = timeline.step(_currentStepIndex);
            StartAnimationStep(ms.cam_pos, ms.cam_rot, ms.cam_type);
            state = STATE_PLAYBACK.PLAY_ONE_STEP;
        }
    }
    void StartFadingOut()
    {
        TooltipPiece.Close();
        raycasterHUD.enabled = false;
        stepFadingOut.Start(0.8f);
        // The index steps back so the next forward press re-enters this step, which then plays
        // instead of fading again while the popup is open.
        _currentStepIndex--;
    }
    bool UpdateFadingOut()
    {
        if (stepFadingOut.running)
        {
            // The fade only advances in STOP; in any other state normal playback runs.
            if (state != STATE_PLAYBACK.STOP) return false;
            orbit.enabled = false;
            if (stepFadingOut.Update())
            {
                raycasterHUD.enabled = true;
                SystemPopup.OpenLightPopUp("$020$BLOCCO COMPLETATO", "$021$Tieni da parte questo blocco, ti servirà in seguito.", null);
            }
            timeline.UpdateStepFadingOut(stepFadingOut.progress);
            return true;
        }

        // While any popup is open, playback and camera movement are held.
        return (SystemPopup.isOpen);
    }
    public void SetStep(int indexStep)
    {
        callbackSliderEnabled = false;
        // The index is clamped to 0..steps_num. Earlier steps are set to 0 and the rest to 1,
        // compared against the unclamped indexStep.
        _currentStepIndex = Mathf.Clamp(indexStep, 0, timeline.steps_num);
        MountingLine.Step ms = timeline.step(_currentStepIndex);
        for (int i = 0; i <= timeline.steps_num; i++)
            timeline.UpdateStepPositions(i, i < indexStep ? 0 : 1, 0.2f, i < indexStep ? true : false);
        hud.SetStep(_currentStepIndex);
        // Outside continuous play the camera moves to the step's own view and the state is forced
        // to STOP.
        if (state != STATE_PLAYBACK.PLAY)
        {
            StartAnimationCamera(ms.cam_pos, ms.cam_rot, ms.cam_type);
            state = STATE_PLAYBACK.STOP;
        }
    }
    /// <summary>
    /// True while the fade timer runs or any popup is open.
    /// </summary>
    bool fadingPartEnded
    {
        get { return stepFadingOut.running || SystemPopup.isOpen; }
    }
    #endregion

    #region TUTORIAL (not implemented)
    public void OpenTutorial() { }
    public void CloseTutorial() { }
    #endregion

    #region SOUND
    void PlaySoundBuild()
    {
        // Random.Range with ints excludes the maximum, so this picks clip 1 or 2; the last step
        // uses the special set.
        if (_currentStepIndex == timeline.steps_num) Sounds.PlayClip("Build_Special_0" + Random.Range(1, 3));
        else Sounds.PlayClip("Build_0" + Random.Range(1, 3));
    }
    #endregion
}
