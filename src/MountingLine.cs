/*
 * Holds one serialized assembly sequence loaded from an .mlx file through Editors.Load: parts with
 * their step, pose and entrance, steps with camera data, spline point lists and the starting
 * camera pose. Fields marked NonSerialized are rebuilt at run time; the loader sets partRoot, and
 * UpdateIndices maps part ids to array indices and to created objects, which the id-based lookups
 * and the step animation methods need first. Initialize sizes the arrays that AddStep and
 * AddToStep then fill. PART_PARAMS holds per-part settings stored by string key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TORDAZA;

[System.Serializable]
public class MountingLine
{
    public float scale;
    public Part[] parts;
    public int steps_num;
    public Step[] steps;

    public SerializableVector3 startCameraPosition;
    public SerializableVector3 startCameraRotation;

    /// <summary>
    /// Each value is a flat array of position and Euler rotation pairs, two entries per point,
    /// keyed by the spline part's name.
    /// </summary>
    public Dictionary<int, SerializableVector3[]> splines;
    public Dictionary<int, SerializableVector3> splinesInfo;

    [NonSerialized]
    public Dictionary<uint, int> id_to_index;
    [NonSerialized]
    public GameObject[] index_to_go;

    [NonSerialized]
    public GameObject partRoot;

    public int version = 256;

    [System.Serializable]
    public struct Part
    {
        public uint id;
        public int step;
        public float direction;
        /// <summary>
        /// An int compared with the resource-path hash keys of the loader's prefab table and
        /// searched by GetPartByName.
        /// </summary>
        public int name;
        public SerializableVector3 position;
        public SerializableVector3 rotation;
        public SerializableVector3 orientation;

        /// <summary>
        /// Full alpha of the part; the fading methods scale this value.
        /// </summary>
        public float visibility;
        public EntranceType entrance;
        public bool isSpline;
        public int material;
    };

    [System.Serializable]
    public struct Step
    {
        public int type; // 1 = parts, 2= container
        public int count;
        public CameraType cam_type;
        public SerializableVector3 cam_pos;
        public SerializableVector3 cam_rot;

    };

    public enum StepType { PARTS = 1, CONTAINER };
    public enum CameraType { SPHERICAL, LINEAR, CUT };
    public enum EntranceType { TRASLATING, FADING };

    /// <summary>
    /// Returns 1 when the part was found and assigned, and 0 otherwise, so AddStep can sum the
    /// count.
    /// </summary>
    public int AddToStep(GameObject go, int step)
    {
        PART part = go.GetComponent<PART>();
        if (part == null)
            return 0;

        if (!id_to_index.ContainsKey(part.id)) return 0;

        parts[id_to_index[part.id]].step = step;

        return 1;
    }

    /// <summary>
    /// Returns -1 when the steps array is full. Otherwise the parts take the current steps_num as
    /// their step, and the new step's index is returned.
    /// </summary>
    public int AddStep(IEnumerable<GameObject> gos, Camera cam)
    {
        if (steps_num >= steps.Length) return -1;

        int step_parts = 0;
        foreach (var go in gos)
        {
            step_parts += AddToStep(go, steps_num);
        }

        Step s;
        s.count = step_parts;
        s.type = (int)StepType.PARTS;
        s.cam_type = MountingLine.CameraType.SPHERICAL;
        s.cam_pos = cam.transform.position;
        s.cam_rot = cam.transform.eulerAngles;

        steps[steps_num++] = s;

        return steps_num - 1;
    }

    /// <summary>
    /// Shared by every instance; each call without makenewlist clears and refills it, so earlier
    /// results change.
    /// </summary>
    public static List<int> parts_selection = new List<int>(64);

    public List<int> GetStepPartsIndex(int step, bool makenewlist = false)
    {
        var ret = parts_selection;
        if (makenewlist) ret = new List<int>(2);
        ret.Clear();

        for (int l = parts.Length, i = 0; i < l; i++)
        {
            if (parts[i].step == step) ret.Add(i);
        }

        return ret;
    }

    public List<PART> GetStepParts(int step)
    {
        List<PART> ret = new List<PART>(2);

        for (int l = parts.Length, i = 0; i < l; i++)
        {
            if (parts[i].step == step)
            {
                var go = index_to_go[i];
                if (go == null) continue;
                var part = go.GetComponent<PART>();
                if (part != null) ret.Add(part);
            }
        }

        return ret;
    }

    /// <summary>
    /// Sizes both parts and steps to n, so AddStep can add at most n steps.
    /// </summary>
    public void Initialize(int n)
    {
        parts = new Part[n];
        steps = new Step[n];
        steps_num = 0;

        scale = 1f;
    }

    public int GetPartIndexByID(uint id)
    {
        return id_to_index[id];
    }

    public Part GetPartByName(int name)
    {
        foreach (Part p in parts)
        {
            if (p.name == name)
                return p;
        }
        // Returned when no part has this name.
        return new Part { isSpline = false };
    }

    public GameObject GetGameObjectByID(uint id)
    {
        return index_to_go[id_to_index[id]];
    }

    /// <summary>
    /// Parts are indexed by array position; a child whose PART id is not among the parts makes the
    /// dictionary indexer throw.
    /// </summary>
    public void UpdateIndices(GameObject root)
    {
        id_to_index = new Dictionary<uint, int>(parts.Length);
        for (int l = parts.Length, i = 0; i < l; i++)
        {
            if (!id_to_index.ContainsKey(parts[i].id))
                id_to_index.Add(parts[i].id, i);
        }

        index_to_go = new GameObject[parts.Length];
        foreach (Transform child in root.transform)
        {
            var part = child.gameObject.GetComponent<PART>();
            if (part != null)
            {
                int index = id_to_index[part.id];
                index_to_go[index] = child.gameObject;
            }
        }
    }

    public static MountingLine Load(string fname)
    {
        return (MountingLine)Editors.Load(fname);
    }

    protected Dictionary<string, PART_PARAMS> parts_params = new Dictionary<string, PART_PARAMS>(128);

    /// <summary>
    /// A null dictionary is recreated empty, so the method reports false.
    /// </summary>
    public bool ContainsPartParams(string key)
    {
        if (parts_params == null)
        {
            parts_params = new Dictionary<string, PART_PARAMS>(128);
            return false;
        }
        return parts_params.ContainsKey(key);
    }

    public PART_PARAMS Params(string key)
    {
        if (parts_params == null) return null;
        return parts_params[key];
    }

    public void SetParams(string key, PART_PARAMS part_params)
    {
        if (parts_params == null) {
            parts_params = new Dictionary<string, PART_PARAMS>(128);
        }
        if (ContainsPartParams(key))
            parts_params[key] = part_params;
        else
            parts_params.Add(key, part_params);
    }

    public Dictionary<string, PART_PARAMS> PartsParams
    {
        get
        {
            return parts_params;
        }
        set
        {
            parts_params = value;
        }
    }

    /// <summary>
    /// Translating parts sit at their stored position plus outDirection * len * t, so len 0.2 and t
    /// 0.5 give 0.1 along it; fading parts get visibility * (1 - t), so 0.8 at t 0.25 gives 0.6.
    /// </summary>
    public virtual void UpdateStepPositions(int step, float t, float len = 0.2f, bool visible = true)
    {
        List<int> parts = GetStepPartsIndex(step);
        foreach (int partId in parts)
        {
            GameObject part = index_to_go[partId];
            // A part with no object is skipped.
            if (part == null)
                continue;

            part.SetActive(visible);

            if (!visible)
                continue;

            Transform parttr = part.transform;
            PART partComponent = part.GetComponent<PART>();

            Part p = this.parts[GetPartIndexByID(partComponent.id)];

            float alpha = p.visibility;

            switch (p.entrance)
            {
                case EntranceType.TRASLATING:
                    parttr.localPosition = p.position + partComponent.outDirection * len * t;
                    break;

                case EntranceType.FADING:
                    alpha *= (1f - t);
                    partComponent.SetAlpha(alpha);
                    break;
            }
        }

    }

    /// <summary>
    /// Fades every active part at once; at t = 1 alpha reaches zero, the part's alpha is reset to
    /// its visibility and the part is hidden, so it starts at full alpha when shown again.
    /// </summary>
    public void UpdateStepFadingOut(float t)
    {
        for (int i = 0; i < index_to_go.Length; i++)
        {
            GameObject go = index_to_go[i];
            if (go == null)
                continue;

            if (!go.activeInHierarchy)
                continue;

            Transform parttr = go.transform;
            PART partComponent = go.GetComponent<PART>();

            Part p = this.parts[GetPartIndexByID(partComponent.id)];

            float alpha = p.visibility;

            alpha *= (1f - t);

            if (alpha == 0f)
            {
                partComponent.SetAlpha(p.visibility);
                go.SetActive(false);
            }
            else partComponent.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// Returns the line itself so the loader can chain steps_num after switching it.
    /// </summary>
    public MountingLine SetActive(bool active)
    {
        partRoot.SetActive(active);
        return this;
    }
}

[System.Serializable]
public class PART_PARAMS
{
    public PART.Type type;

    public SerializableVector3 center = Vector3.zero;
    public SerializableVector3 free_axis = Vector3.right;
    public float free_axis_roto_step = 0f;

    public PART.MaterialType material;

}
