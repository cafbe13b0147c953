/*
 * Extension methods that edit Unity meshes in place: copying one mesh's vertex channels and
 * triangles into another, giving each vertex two-bone skin weights by its position along a line
 * segment, scaling and offsetting vertices or scaling normals, and reversing triangle winding.
 * Each edit reads an array from the mesh, changes it, and assigns it back, because Mesh array
 * getters return copies.
 */
using UnityEngine;

namespace TORDAZA
{
	public static class MeshExtensions
	{
		public static void Copy (this Mesh newmesh, Mesh mesh)
		{
			newmesh.vertices = mesh.vertices;
			newmesh.uv = mesh.uv;
			newmesh.uv2 = mesh.uv2;
			newmesh.uv3 = mesh.uv3;
			newmesh.uv4 = mesh.uv4;
			newmesh.normals = mesh.normals;
			newmesh.colors = mesh.colors;
			newmesh.tangents = mesh.tangents;
			// Removes the " Instance" suffix wherever it occurs in the name.
			newmesh.name = mesh.name.Replace(" Instance", string.Empty);
			
			// The subMeshCount must be set before SetTriangles can write to those indices; a
			// single submesh takes the flat triangles array.
			if (mesh.subMeshCount > 1) {
				newmesh.subMeshCount = mesh.subMeshCount;
				for (int i = 0; i < mesh.subMeshCount; i++) {
					newmesh.SetTriangles(mesh.GetTriangles(i), i);
				}
			} else {
				newmesh.triangles = mesh.triangles;
			}
			
			// Passing false keeps the CPU-side data readable after the upload.
			newmesh.UploadMeshData(false);
		}
		
		public static void SkinAlongLine (this Mesh m, Vector3 from, Vector3 to, int nodes)
		{
			Vector3[] vertices = m.vertices;
			int numVertices = vertices.Length;
			BoneWeight[] weights = new BoneWeight[numVertices];
			
			Vector3 lineDir = (to - from).normalized;
			float magnitude = (to - from).magnitude;
			
			BoneWeight weight = new BoneWeight();
			float nodeMax = nodes - 1;
			// Turns distance along the line into a fractional node index. For example, with nodes
			// 5 and length 8, a vertex 3 units along gets 1.5, so bone 1 gets weight 0.5 and bone
			// 2 gets weight 0.5.
			float magToWeight = nodeMax / magnitude;
			for (int i = 0; i < numVertices; i++) {
				Vector3 proj = Vector3.Project(vertices[i] - from, lineDir);
				float w = Vector3.Dot(proj, lineDir);
				// The clamp pins vertices before from to node 0 and vertices past to at the last
				// node.
				float weightfloat = Mathf.Clamp(w * magToWeight, 0f, nodeMax);
				float wholeWeight = Mathf.Floor(weightfloat);
				float weightTopart = weightfloat - wholeWeight;
				
				weight.boneIndex0 = (int) wholeWeight;
				weight.weight0 = 1f - weightTopart;
				// At the last node or on an exact node there is no next bone, so the second slot
				// repeats the index with zero weight.
				if (weight.boneIndex0 < nodes - 1 && weightTopart > 0f) {
					weight.boneIndex1 = weight.boneIndex0 + 1;
					weight.weight1 = weightTopart;
				} else {
					weight.boneIndex1 = weight.boneIndex0;
					weight.weight1 = 0f;
				}
				
				weight.boneIndex2 = 0;
				weight.weight2 = 0f;
				
				weight.boneIndex3 = 0;
				weight.weight3 = 0f;
				
				weights[i] = weight;
				
				
			}
			m.boneWeights = weights;
		}
		
		public static void TransformVertices (this Mesh m, Vector3 s, Vector3 off)
		{
			Vector3[] vertices = m.vertices;
			int vertCount = vertices.Length;
			for (int i = 0; i < vertCount; i++) {
				vertices[i] = Vector3.Scale(vertices[i], s) + off;
			}
			m.vertices = vertices;
		}
		
		public static void TransformNormals (this Mesh m, Vector3 s)
		{
			Vector3[] normals = m.normals;
			int normalCount = normals.Length;
			for (int i = 0; i < normalCount; i++) {
				normals[i] = Vector3.Scale(normals[i], s);
			}
			m.normals = normals;
		}
		
		public static void FlipFaces (this Mesh m)
		{
			for (int i = 0; i < m.subMeshCount; i++) {
				int[] tris = m.GetTriangles(i);
				int numtris = tris.Length;
				// Swapping the first two indices of each triangle reverses its winding.
				for (int n = 0; n < numtris; n += 3) {
					int val1 = tris[n];
					int val2 = tris[n + 1];
					tris[n] = val2;
					tris[n + 1] = val1;
				}
				m.SetTriangles(tris, i);
			}
		}
	}
}
