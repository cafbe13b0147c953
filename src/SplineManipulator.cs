/*
 * Turns the BezierPoint children of its object into a cubic Bezier path and a tube mesh around it,
 * rebuilt when a point moves, also in edit mode. RecreatePath reads the points in hierarchy order,
 * RefreshInfo builds an eight-point circular cross-section of the given radius, and GenerateMesh
 * sweeps that section along the path at intervals of step. Refresh runs all three, gives the new
 * mesh to a MeshCollider when one exists, and stores the bounding-box center of the points.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SplineManipulator : MonoBehaviour
{
    [Header("Render Settings")]
    public Material CurveMaterial;
    public Material PointsMaterial;
    public bool ShowHandles;

    Vector3[] sectionPoints;
    MeshFilter meshFilter;
    Vector3 center;

    public int Segments = 30;
    public Color lineColor = Color.black;
    public Color handleColor = Color.red;
    public float radius = 0.05f;
    /// <summary>
    /// Passed to GetPointForwardFrom as the interval between tube rings.
    /// </summary>
    public float step = 0.3f;

    BezierSpline path = new BezierSpline();

    public BezierSpline Path
    {
        get
        {
            return path;
        }
    }

    public Vector3 pointsCenter
    {
        get
        {
            return center;
        }
    }

    void OnEnable()
    {
        RefreshInfo();
    }

    void RefreshInfo()
    {
        sectionPoints = new Vector3[8];
        float angle = 0f;
        float angleStep = Mathf.PI * 0.25f;
        // Eight points 45 degrees apart; with radius 0.05 the first is (0.05, 0, 0) and the second
        // about (0.0354, 0.0354, 0).
        for (int i = 0; i < 8; i++)
        {
            float x = radius * Mathf.Cos(angle);
            float y = radius * Mathf.Sin(angle);
            angle += angleStep;
            sectionPoints[i] = new Vector3(x, y, 0f);
        }

        meshFilter = GetComponent<MeshFilter>();
        // A mesh renderer is added together with the filter so the tube becomes visible.
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            gameObject.AddComponent<MeshRenderer>();
        }
    }

    void Update()
    {
        // When the object itself moves, the offset is passed to the points and the object returns
        // to the origin, so the points keep the dragged position.
        if (transform.hasChanged)
        {
            Vector3 offset = transform.position;
            foreach (Transform child in transform)
            {
                child.position += offset;
            }
            transform.position = Vector3.zero;
        }

        bool changed = false;
        foreach (Transform child in transform)
        {
            if (child.hasChanged)
            {
                // Clearing the flag makes a point count only once per move.
                child.hasChanged = false;
                changed = true;
            }
        }

        if (changed)
        {
            Refresh();
        }
    }

    public void Refresh()
    {
        RefreshInfo();
        RecreatePath();
        GenerateMesh();

        MeshCollider meshCollider = gameObject.GetComponent<MeshCollider>();
        if (meshCollider != null)
        {
            // The collider's mesh is cleared and then set again so that it takes the rebuilt mesh.
            meshCollider.sharedMesh = null;
            meshCollider.sharedMesh = meshFilter.sharedMesh;
        }

        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (Transform child in transform)
        {
            // Axis-aligned bounds of the child points in world space; center is their midpoint.
            min = new Vector3(Mathf.Min(min.x, child.position.x), Mathf.Min(min.y, child.position.y), Mathf.Min(min.z, child.position.z));
            max = new Vector3(Mathf.Max(max.x, child.position.x), Mathf.Max(max.y, child.position.y), Mathf.Max(max.z, child.position.z));
        }
        center = (min + max) * 0.5f;
    }

    void GenerateMesh()
    {
        // A tube needs at least two points.
        if (transform.childCount < 2)
            return;

        float t = 0f;
        Vector3 previous = transform.GetChild(0).position;
        int rings = 0;
        List<Vector3> vertices = new List<Vector3>();
        Vector3 direction = Vector3.zero;
        Matrix4x4 matrix;

        while (t < 1f)
        {
            t = path.GetPointForwardFrom(t, step, 100);
            Vector3 point = path.InterpolatePositions(t);
            direction = Vector3.Normalize(point - previous);
            // Each ring is placed at the previous sample, facing the new one, so the tube follows
            // the curve's direction.
            matrix = Matrix4x4.TRS(previous, Quaternion.LookRotation(direction, Vector3.up), Vector3.one);
            for (int i = 0; i < 8; i++)
            {
                vertices.Add(matrix.MultiplyPoint(sectionPoints[i]));
            }
            previous = point;
            rings++;
        }

        // A last ring just before the end of the path reuses the last direction so the tube
        // reaches the final point.
        previous = path.InterpolatePositions(0.9999f);
        matrix = Matrix4x4.TRS(previous, Quaternion.LookRotation(direction, Vector3.up), Vector3.one);
        for (int i = 0; i < 8; i++)
        {
            vertices.Add(matrix.MultiplyPoint(sectionPoints[i]));
        }
        rings++;

        List<int> triangles = new List<int>();
        for (int ring = 0; ring < rings - 1; ring++)
        {
            for (int side = 0; side < 7; side++)
            {
                // Each band between ring r and r + 1 gets two triangles per side; for ring 1, side
                // 2 this adds 10, 11, 18 and 11, 19, 18.
                triangles.Add(ring * 8 + side);
                triangles.Add(ring * 8 + side + 1);
                triangles.Add((ring + 1) * 8 + side);
                triangles.Add(ring * 8 + side + 1);
                triangles.Add((ring + 1) * 8 + side + 1);
                triangles.Add((ring + 1) * 8 + side);
            }
            // The eighth side joins vertex 7 back to vertex 0 and closes the ring.
            triangles.Add(ring * 8 + 7);
            triangles.Add(ring * 8);
            triangles.Add((ring + 1) * 8 + 7);
            triangles.Add(ring * 8);
            triangles.Add((ring + 1) * 8);
            triangles.Add((ring + 1) * 8 + 7);
        }

        Mesh mesh = new Mesh();
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateNormals();
        // Passing false keeps the mesh readable from scripts.
        mesh.UploadMeshData(false);
        // The old mesh is destroyed before it is replaced, so each rebuild leaves no unused mesh
        // behind.
        if (meshFilter.sharedMesh != null) DestroyImmediate(meshFilter.sharedMesh);
        meshFilter.sharedMesh = mesh;
    }

    public GameObject AddPoint(Vector3 position)
    {
        GameObject point = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // The name is provisional; RecreatePath renames every point by its index.
        point.name = name + "_p0";
        point.transform.SetParent(gameObject.transform);
        point.transform.position = position;
        point.GetComponent<MeshRenderer>().sharedMaterial = PointsMaterial;
        point.AddComponent<BezierPoint>();
        RecreatePath();
        return point;
    }

    public void RecreatePath()
    {
        // Points are read in world space, so the object is kept at the origin without rotation.
        transform.rotation = Quaternion.identity;
        transform.position = Vector3.zero;
        path = new BezierSpline();

        BezierPoint[] points = GetComponentsInChildren<BezierPoint>();
        int count = points.Length;
        if (count < 2)
            return;

        for (int i = 0; i < count - 1; i++)
        {
            BezierPoint current = points[i];
            current.index = i;
            current.name = name + "_p" + i;
            BezierPoint next = points[i + 1];
            next.index = i + 1;
            next.name = name + "_p" + (i + 1);

            Transform currentTr = current.gameObject.transform;
            Transform nextTr = next.gameObject.transform;
            Vector3 currentUp = currentTr.up;
            Vector3 nextUp = nextTr.up;

            path.Add(currentTr.position, currentUp);
            // Each segment uses four control points: the handles lie along each point's right axis
            // at a distance of its local x scale, and the up vectors blend at one third and two
            // thirds between the two points.
            path.Add(currentTr.position + currentTr.right * currentTr.localScale.x, Vector3.Lerp(currentUp, nextUp, 1f / 3f).normalized);
            path.Add(nextTr.position - nextTr.right * nextTr.localScale.x, Vector3.Lerp(currentUp, nextUp, 2f / 3f).normalized);
            path.Add(nextTr.position, nextUp);
        }
    }
}
