// Stand-in for Unity: Mesh, MeshFilter and renderers as plain state. Mesh arrays are copied in and out as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] t1 = new Vector2[0], t2 = new Vector2[0], t3 = new Vector2[0], t4 = new Vector2[0];
        Color[] c = new Color[0];
        Vector4[] tan = new Vector4[0];
        BoneWeight[] bw = new BoneWeight[0];
        readonly List<int[]> subs = new List<int[]> { new int[0] };

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        public Vector3[] vertices { get { return Copy(v); } set { v = Copy(value); Fit(); } }
        public Vector3[] normals { get { return Copy(n); } set { n = Copy(value); } }
        public Vector2[] uv { get { return Copy(t1); } set { t1 = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(t2); } set { t2 = Copy(value); } }
        public Vector2[] uv3 { get { return Copy(t3); } set { t3 = Copy(value); } }
        public Vector2[] uv4 { get { return Copy(t4); } set { t4 = Copy(value); } }
        public Color[] colors { get { return Copy(c); } set { c = Copy(value); } }
        public Vector4[] tangents { get { return Copy(tan); } set { tan = Copy(value); } }
        public BoneWeight[] boneWeights { get { return Copy(bw); } set { bw = Copy(value); } }
        public int subMeshCount { get { return subs.Count; } set { while (subs.Count < value) subs.Add(new int[0]); if (subs.Count > value) subs.RemoveRange(value, subs.Count - value); } }
        public int[] triangles { get { return subs.SelectMany(s => s).ToArray(); } set { subs.Clear(); subs.Add(Copy(value)); } }

        public void SetVertices(List<Vector3> inVertices) { v = inVertices.ToArray(); Fit(); }
        // as in Unity, assigning vertices recomputes the bounds
        public Bounds bounds { get; set; }
        void Fit() { Bounds b = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero); foreach (Vector3 p in v) b.Encapsulate(p); bounds = b; }
        public int[] GetTriangles(int submesh) { return Copy(subs[submesh]); }
        // as in Unity, a submesh index outside subMeshCount is an error and nothing is set
        public void SetTriangles(int[] triangles, int submesh) { if (submesh < 0 || submesh >= subs.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; } subs[submesh] = Copy(triangles); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }
        public void UploadMeshData(bool markNoLongerReadable) { }

        // each vertex: the normalised sum of the normals of the faces around it, weighted by their area
        public void RecalculateNormals()
        {
            n = new Vector3[v.Length];
            int[] tri = triangles;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(v[tri[i + 1]] - v[tri[i]], v[tri[i + 2]] - v[tri[i]]);
                for (int k = 0; k < 3; k++) n[tri[i + k]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material[] shared = new Material[0];
        bool own;

        public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; own = false; } }
        // material(s): the renderer's own copies of its shared materials, made on first use as in Unity
        public Material material { get { Material[] m = materials; return m.Length > 0 ? m[0] : null; } set { sharedMaterial = value; own = true; } }
        public Material[] materials
        {
            get
            {
                if (!own) { shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m)); own = true; }
                return (Material[])shared.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer { }
}
