/*
 * Mesh utilities: one multiplies each vertex position by a factor about the mesh's local origin,
 * the other logs the UV count and every UV.
 */
using UnityEngine;

namespace Universal
{
    public static class MeshHelpers
    {
        public static void ScaleMesh(Mesh mesh, float scaleFactor)
        {
            var vertices = mesh.vertices;

            for (int i = 0; i < vertices.Length; i++)
                vertices[i] *= scaleFactor;

            // The vertices getter returns a copy, so the scaling only takes effect once assigned
            // back.
            mesh.vertices = vertices;
        }

        public static void DumpUVMesh(Mesh mesh)
        {
            Debug.Log( "Count = " + mesh.uv.Length );

            var uvs = mesh.uv;
            foreach( var u in uvs )
                Debug.Log( u );
        }
    }
}
