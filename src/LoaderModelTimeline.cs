/*
 * Builds the assembly timeline for the model named in MODEL_SELECTED and moves a global step
 * number across it. Awake reads aliases.json into parts and loads one prefab per distinct resource
 * path into parts_prefab. LoadTimeline starts a coroutine that reads the model's popup and project
 * lists, loads each .mlx file as a MountingLine under its own child of a new root, and creates
 * that line's splines and part objects. It updates the static fields behind loadingProgress as it
 * goes. Afterwards deltaStepIndex minus the global step gives the local step in
 * mlines[currentMline], and the current line moves by one when that index leaves its range.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TORDAZA;
using SimpleJSON;

public class LoaderModelTimeline : MonoBehaviour
{
    /// <summary>
    /// Raised once, after every file has been processed and failed lines have been dropped, just
    /// before Restart.
    /// </summary>
    public delegate void ModelTimelineInitialized();
    public ModelTimelineInitialized modelTimelineInitialized;

    [SpaceAttribute(5)]
    [SerializeField]
    public StringsDictionary parts = new StringsDictionary(512);
    /// <summary>
    /// Keyed by the resource path's GetHashCode, so a part's int name is matched against the hash
    /// of its path in GetPartGameObject.
    /// </summary>
    public Dictionary<int, GameObject> parts_prefab;

    /// <summary>
    /// Key used in both robot_popups.json and robot_projects.json, and the folder name of the .mlx
    /// files; it must be set before LoadTimeline runs.
    /// </summary>
    static public string MODEL_SELECTED = string.Empty;

    GameObject root;

    JSONNode popups;

    SplineGenerator splineGenerator;

    int indexSpline = 0;

    /// <summary>
    /// Loaded lines in file order; failed files are removed once loading ends, so indices follow
    /// successful loads only.
    /// </summary>
    MountingLine[] mlines;
    int currentMline = 0;
    /// <summary>
    /// Running total of steps_num up to and including the current line; subtracting the global step
    /// gives the local step index.
    /// </summary>
    int deltaStepIndex = 0;
    /// <summary>
    /// Sum of steps_num over all loaded lines.
    /// </summary>
    int totalStepNum = 0;

    /// <summary>
    /// progress is the share already finished, factorProgress is each file's share of the whole,
    /// and currentProgress is the fraction reached inside the file being loaded.
    /// </summary>
    static float progress = 0f;
    static float factorProgress = 0f;
    static float currentProgress = 0f;
    static public float loadingProgress
    {
        get
        {
            // Example: with four files factorProgress is 0.25; after the first file progress is
            // 0.9 * 0.25 = 0.225, and at currentProgress 0.5 in the second file this returns 0.5 *
            // 0.25 + 0.225 = 0.35. The files fill 0.9 in total, and AsyncLoadTimeline sets the
            // last tenth at its end.
            return (currentProgress * factorProgress) + progress;
        }
    }

    void Awake()
    {
        InitializeDictionary();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void InitializeDictionary()
    {
        string json = Editors.LoadText(Application.streamingAssetsPath + "/Projects/aliases.json", false);
        JSONClass js = JSONNode.Parse(json) as JSONClass;

        foreach (KeyValuePair<string, JSONNode> pair in js)
        {
            string name = pair.Value.ToString(false);
            // The value's text form is unquoted so that only the resource path is kept.
            name = name.Unquote();
            Debug.Log($"added {pair.Key} : {name}");

            parts.SafeAdd(pair.Key, name);
        }

        parts_prefab = new Dictionary<int, GameObject>(parts.Count);
        foreach (var pair in parts) //StringsDictionary
        {
            // The key is the hash of the path, not of the alias, so aliases that share a path
            // share one entry: the first prefab stays and later ones are only logged.
            var key = pair.Value.GetHashCode();

            Debug.Log($"LOADING {pair.Value}/{key} : {pair.Key}");

            GameObject part_prefab = Resources.Load(pair.Value) as GameObject;

            // A path that cannot be loaded gets no entry, so parts naming it return null from
            // GetPartGameObject and are not instantiated.
            if (part_prefab == null)
            {
                Debug.LogError($"ERROR caricando la Part {pair.Value}");
            }
            else if (parts_prefab.ContainsKey(key))
            {
                string curval = parts_prefab[key].name;
                Debug.Log($"ALIAS FOUND {key} {pair.Value} with {curval}");
            }
            else parts_prefab.Add(key, part_prefab);
        }

        // The generator created here is the one AddNewSpline and AddPointLast use for every line.
        splineGenerator = gameObject.AddComponent<SplineGenerator>();
        splineGenerator.pointsMaterial = Resources.Load<Material>("BezierPointMat");

    }


    public void LoadTimeline()
    {
        StartCoroutine(AsyncLoadTimeline());
    }

    IEnumerator AsyncLoadTimeline()
    {
        string jsonPopup = Editors.LoadText(Application.streamingAssetsPath + "/Projects/robot_popups.json", false);
        JSONClass jsn = JSONNode.Parse(jsonPopup) as JSONClass;
        // Per-step popup text for the selected model, read later by OpenPopupStartStep and
        // OpenPopupEndStep.
        popups = jsn[MODEL_SELECTED];

        // content:
        string json = Editors.LoadText(Application.streamingAssetsPath + "/Projects/robot_projects.json", false);
        jsn = JSONNode.Parse(json) as JSONClass;
        JSONArray files = jsn[MODEL_SELECTED].AsArray;

        string[] names = new string[files.Count];
        int i = 0;
        foreach (JSONNode fname in files)
        {
            // Each entry is a file name without extension, giving a path such as
            // Projects/<model>/<name>.mlx under streaming assets.
            names[i++] = Application.streamingAssetsPath + "/Projects/" + MODEL_SELECTED + "/" + (string)fname + ".mlx";
        }

        mlines = new MountingLine[names.Length];

        // Every line gets its own child of this root, named root_1, root_2 and so on, counted from
        // one.
        root = gameObject.AddEmpty("root");

        progress = 0;
        currentProgress = 0;
        factorProgress = 1f / mlines.Length;
        int nl = names.Length;
        for (i = 0; i < nl; i++)
        {
            MountingLine mline = MountingLine.Load(names[i]);
            if (mline != null)
            {
                GameObject go = root.AddEmpty("root_" + (i + 1));
                // PART's static current line points at this line before any of its splines or
                // parts are created.
                PART.currentMountingLine = mline;
                mline.partRoot = go;
                
                currentProgress = 0.05f;
                // The loader's scale follows the line being built, so after loading it holds the
                // scale of the last line loaded.
                transform.localScale = new Vector3(mline.scale, mline.scale, mline.scale);

                //add splines
                LoadSplines(mline);
                yield return new WaitForEndOfFrame();

                // A line that fails to load leaves a null slot here, dropped once all are loaded.
                mlines[i] = mline;

                currentProgress = 0.1f;

                yield return new WaitForEndOfFrame();

                yield return StartCoroutine(ShowMountingLine(mline, go));

                currentProgress = 0.9f;
                // Each line is hidden once built; Restart then decides which line is shown.
                mline.SetActive(false);

                totalStepNum += mline.steps_num;

                yield return new WaitForEndOfFrame();
            }
            else
            {
                Debug.LogError($"ERRORE! MLX File {names[i]} non caricato correttamente.");
            }

            // A failed file still advances progress by its share, so the total still reaches 0.9.
            progress += 0.9f * factorProgress;
            currentProgress = 0;
        }

        mlines = System.Array.FindAll(mlines, ml => ml != null);

        if (modelTimelineInitialized != null)
        {
            modelTimelineInitialized();
        }

        // Restart calls SetActive on every entry, so it runs only after the null slots have been
        // removed.
        Restart();

        progress = 0.95f;

        yield return new WaitForSeconds(0.1f);
        progress = 0.98f;

        yield return new WaitForSeconds(0.1f);
        progress = 1f;

        yield return new WaitForEndOfFrame();

    }

    IEnumerator ShowMountingLine(MountingLine ml, GameObject root)
    {

        transform.localScale = new Vector3(ml.scale, ml.scale, ml.scale);

        int n = ml.parts.Length;
        for (int i = 0; i < n; i++)
        {
            MountingLine.Part p = ml.parts[i];
            // Spline parts already exist as objects built by LoadSplines.
            if (p.isSpline) continue;

            GameObject prefab = GetPartGameObject(p.name);
            // Parts whose name hash has no prefab are skipped but still count toward progress.
            if (prefab != null)
            {
                GameObject go = InstantiatePartPrefab(prefab);
                go.name = prefab.name;
                // Passing false keeps local coordinates, so the stored position and rotation apply
                // relative to the line's root.
                go.transform.SetParent(root.transform, false);
                go.transform.localPosition = p.position;
                go.transform.localEulerAngles = p.rotation;

                PART part = go.AddComponent<PART>();
                part.InitializeParams(p);

            }

            // Spreads this loop over 0.1 to 0.8 of the file's share; with n = 10 and i = 5 the
            // value is 0.1 + 0.7 * 5 / 10 = 0.45.
            currentProgress = 0.1f + (0.7f * i / n);
            yield return new WaitForEndOfFrame();
        }

        currentProgress = 0.8f;

        yield return new WaitForEndOfFrame();


        // Runs only after all children exist, because index_to_go is filled from the root's
        // children and the later id lookups need it.
        ml.UpdateIndices(root);

        foreach (Transform child in root.transform)
        {
            PART part = child.GetComponent<PART>();
            if (part != null)
            {
                part.SetMaterials();
            }
        }

    }

    #region -- parts management --

    /// <summary>
    /// Returns null for a hash with no loaded prefab.
    /// </summary>
    public GameObject GetPartGameObject(int pname_hash)
    {
        if(!parts_prefab.ContainsKey(pname_hash))
        {
            return null;
        }
        return parts_prefab[pname_hash];
    }

    public GameObject InstantiatePartPrefab(GameObject partGo)
    {
        // An optional sticker prefab is loaded from "Adesivi/" plus the part's name, and when it
        // exists it is instantiated as a child of the new part.
        string stickerName = "Adesivi/" + partGo.name;
        GameObject stickerPrefab = Resources.Load(stickerName) as GameObject;

        GameObject go = Instantiate(partGo);

        if (stickerPrefab != null)
        {
            GameObject sticker = Instantiate(stickerPrefab);
            sticker.transform.parent = go.transform;
        }

        return go;
    }

    /// <summary>
    /// Adding a new spline with name game object and split id in mount line
    /// </summary>
    /// <param name="ml">MountingLine that holds the spline part</param>
    /// <param name="name">Name of the game object</param>
    /// <returns>first point game object of the spline</returns>
    public GameObject AddNewSpline(MountingLine ml, int name)
    {
        // GenerateSpline returns the spline's first point, whose parent is the spline object that
        // gets the collider and the PART component.
        GameObject generatedSpline = splineGenerator.GenerateSpline(ml.partRoot.transform);

        GameObject spline = generatedSpline.transform.parent.gameObject;
        spline.name = name.ToString();
        spline.AddComponent<MeshCollider>();
        PART part = spline.AddComponent<PART>();
        // When no part has this name, GetPartByName returns a default Part with isSpline false.
        MountingLine.Part mpart = ml.GetPartByName(name);

        part.InitializeParams(mpart);

        indexSpline++;

        return generatedSpline;
    }

    GameObject AddPointLast()
    {
        return splineGenerator.AddPointLast();
    }

    public void LoadSplines(MountingLine ml)
    {
        if (ml.splines == null)
            return;

        foreach (var spline in ml.splines)
        {
            // Each spline is keyed by its part's name, which also becomes the spline object's
            // name.
            var newSpline = AddNewSpline(ml, spline.Key);
            SplineManipulator splineManipulator = newSpline.transform.parent.GetComponent<SplineManipulator>();

            if (ml.splinesInfo.ContainsKey(spline.Key))
            {
                // Optional settings per spline: x is used as the tube radius and y as the ring
                // step.
                SerializableVector3 dataSpline = ml.splinesInfo[spline.Key];
                splineManipulator.radius = dataSpline.x;
                splineManipulator.step = dataSpline.y;
            }

            int pointIndex = 0;
            while (true)
            {
                // The stored array alternates position and Euler rotation, two entries per point;
                // six entries give three points, the first from AddNewSpline and the rest from
                // AddPointLast.
                newSpline.transform.position = spline.Value[pointIndex];
                newSpline.transform.rotation = Quaternion.Euler(spline.Value[pointIndex + 1]);
                // Control-point spheres are hidden, so only the tube mesh shows.
                newSpline.GetRenderer().enabled = false;
                pointIndex += 2;
                if (pointIndex >= spline.Value.Length)
                {
                    break;
                }
                newSpline = AddPointLast();
            }
            // Builds the path and mesh once all points are placed.
            splineManipulator.Refresh();
        }
    }

    /// <summary>
    /// Opens the information popup attached to the start of a step.
    /// </summary>
    /// <param name="step"> Stage for which attached file</param>
    public void OpenPopupStartStep(int step)
    {
        if (popups == null || popups.Count <= 0)
            return;

        // Step 7 gives the key "step_0007"; a step with no entry opens nothing.
        string key = "step_" + step.ToString("D4");
        if (popups[key] == null)
            return;

        Game.SystemPopup.OpenLightPopUp("$436$INFORMAZIONE", popups[key], null);

    }

    /// <summary>
    /// Opens the information popup attached to the end of a step.
    /// </summary>
    /// <param name="step"></param>
    public void OpenPopupEndStep(int step)
    {
        if (popups == null || popups.Count <= 0)
            return;

        // Same as the start popup but with the "endstep_" prefix, e.g. "endstep_0007".
        string key = "endstep_" + step.ToString("D4");
        if (popups[key] == null)
            return;

        Game.SystemPopup.OpenLightPopUp("$436$INFORMAZIONE", popups[key], null);
    }

    #endregion

    #region -- camera management --

    public Vector3 startCameraPosition
    {
        get
        {
            // Uses the last loaded line, the one Restart leaves visible.
            return mlines[mlines.Length - 1].startCameraPosition;
        }
    }


    public Vector3 startCameraRotation
    {
        get
        {
            return mlines[mlines.Length - 1].startCameraRotation;
        }
    }

    public Vector3 currentStartCameraPosition
    {
        get
        {
            // Follows the line selected by currentMline, which changes as steps cross line
            // boundaries.
            return mlines[currentMline].startCameraPosition;
        }
    }

    public Vector3 currentStartCameraRotation
    {
        get
        {
            return mlines[currentMline].startCameraRotation;
        }
    }

    #endregion

    public int currentPart { get { return currentMline; } }

    public int steps_num
    {
        get
        {
            return totalStepNum;
        }
    }

    public bool thisStepChangePart(int step)
    {
        // True when the global step lies past the current line's range, i.e. when the next step
        // call will move to the next line.
        int sidx = deltaStepIndex - step;
        return (sidx < 0);
    }

    public void UpdateStepPositions(int step, float t, float len = 0.2f, bool visible = true)
    {
        // Converts the global step into the current line's local step index before delegating.
        mlines[currentMline].UpdateStepPositions(deltaStepIndex - step, t, len, visible);
    }

    public void UpdateStepFadingOut(float t)
    {
        mlines[currentMline].UpdateStepFadingOut(t);
    }

    public MountingLine.Step step(int currentStepIndex)
    {
        // Starting at step 1 shows only the first line and hides the rest.
        if (currentStepIndex == 1)
        {
            for (int i = 0; i < mlines.Length; i++)
            {
                mlines[i].SetActive(i == 0);
            }
        }

        UpdateMountingLines(currentStepIndex);

        return mlines[currentMline].steps[Mathf.Clamp(deltaStepIndex - currentStepIndex, 0, mlines[currentMline].steps.Length - 1)];
    }

    public void Tooltip(int currentStepIndex)
    {
        Game.TooltipPiece.Close();

        MountingLine ml = mlines[currentMline];

        // Local step index; parts are matched by their step field.
        int sidx = deltaStepIndex - currentStepIndex;

        List<MountingLine.Part> stepParts = new List<MountingLine.Part>();

        for (int i = 0; i < ml.parts.Length; i++)
        {
            if (ml.parts[i].step == sidx)
                stepParts.Add(ml.parts[i]);
        }

        // Tooltips open only when the step has at most three parts; with more, nothing opens after
        // the earlier tooltip has been closed.
        if (stepParts.Count <= 3)
        {
            foreach (MountingLine.Part p in stepParts)
            {
                GameObject go = ml.GetGameObjectByID(p.id);
                if (go != null)
                {
                    PART component = go.GetComponent<PART>();
                    Game.TooltipPiece.Open(go.name, component.parameters.material, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Shows only the last line, which holds the finished model, and points the step mapping back
    /// at the first line.
    /// </summary>
    public void Restart()
    {
        for (int i = 0; i < mlines.Length; i++)
        {
            mlines[i].SetActive(i == mlines.Length - 1);
        }

        deltaStepIndex = mlines[0].steps_num;
        currentMline = 0;

        //reset positions for last mline
        for (int i = 0; i <= steps_num; i++)
        {
            mlines[mlines.Length - 1].UpdateStepPositions(i, 0, 0.2f, true);
        }
    }

    void UpdateMountingLines(int step)
    {
        int prevIndex = deltaStepIndex - step;
        if (prevIndex < 0)
        {
            mlines[currentMline++].SetActive(false);
            deltaStepIndex += mlines[currentMline].SetActive(true).steps_num;
        }
        int currStep = mlines[currentMline].steps_num;
        if (prevIndex >= currStep)
        {
            deltaStepIndex -= mlines[currentMline--].SetActive(false).steps_num;
            mlines[currentMline].SetActive(true);
        }
    }

}
