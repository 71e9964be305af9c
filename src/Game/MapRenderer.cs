/*
 * Renders a byte heightmap as a terrain mesh that is built once and then updated in place. The
 * first DrawMap call builds a grid with one vertex per height sample plus one centre vertex per
 * cell. Each cell is triangulated as four triangles fanning around its centre. Later calls only
 * rewrite vertex heights and recompute normals, so the heightmap must keep the dimensions of the
 * first call.
 */
using UnityEngine;

namespace Elbevo.Game
{
    public class MapRenderer : MonoBehaviour
    {
        /// <summary>
        /// Scales each byte height step to world units.
        /// </summary>
        private const float TileHeight = 1f;

        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private MeshFilter meshFilter;

        /// <summary>
        /// Chooses build or update in DrawMap; set once and never cleared.
        /// </summary>
        private bool _mapCreated;
        
        public void DrawMap(byte[,] heightMap)
        {
            if (!_mapCreated)
            {
                var mesh = BuildMesh(heightMap);
                meshFilter.mesh = mesh;
                _mapCreated = true;
            }
            else
            {
                UpdateMesh(meshFilter.mesh, heightMap);
            }
        }

        private void UpdateMesh(Mesh mesh, byte[,] heightMap)
        {
            int width = heightMap.GetLength(0);
            int height = heightMap.GetLength(1);
            int faceWidth = width - 1;
            int faceHeight = height - 1;

            var verts = mesh.vertices;

            for (int z = 0; z < height; z++)
            for (int x = 0; x < width; x++)
            {
                // Grid vertices are stored row by row along z, with heightMap indexed [x, z],
                // matching the layout BuildMesh creates.
                int index = z * width + x;
                verts[index].y = heightMap[x, z] * TileHeight;
            }

            int mid = width * height;
            for (int j = 0; j < faceHeight; j++)
            for (int i = 0; i < faceWidth; i++)
            {
                int i00 = j * width + i;
                int i10 = i00 + 1;
                int i01 = (j + 1) * width + i;
                int i11 = i01 + 1;

                // Centre vertices follow the grid block; each is re-averaged from its four corners
                // so cells follow the new heights.
                int faceIndex = mid + (j * faceWidth + i);
                verts[faceIndex].y = (verts[i00].y + verts[i10].y + verts[i01].y + verts[i11].y) * 0.25f;
            }

            mesh.vertices = verts;
            mesh.RecalculateNormals();
        }

        private Mesh BuildMesh(byte[,] heightMap)
        {
            int width = heightMap.GetLength(0);
            int height = heightMap.GetLength(1);
            int faceWidth = width - 1;
            int faceHeight = height - 1;
            
            // Example: a 3×3 heightmap gives 9 grid plus 4 centre vertices (13), and 4 cells × 12
            // = 48 triangle indices.
            var vertices = new Vector3[(width * height) + (faceWidth * faceHeight)];
            var uvs = new Vector2[vertices.Length];
            var triangles = new int[faceWidth * faceHeight * 12];

            for (int z = 0; z < height; z++)
            for (int x = 0; x < width; x++)
            {
                int index = z * width + x;
                vertices[index] = new Vector3(x, heightMap[x, z] * TileHeight, z);
                // UVs stretch from 0 to 1 across the whole map.
                uvs[index] = new Vector2((float)x / (width - 1), (float)z / (height - 1));
            }

            int mid = width * height;
            int counter = 0;
            for (int j = 0; j < faceHeight; j++)
            for (int i = 0; i < faceWidth; i++)
            {
                int i00 = j * width + i;
                int i10 = i00 + 1;
                int i01 = (j + 1) * width + i;
                int i11 = i01 + 1;

                int faceIndex = mid + (j * faceWidth + i);

                // For cell (0,0) of a 3-wide map the corners are vertices 0, 1, 3 and 4, and the
                // centre is vertex 9, placed at their average position and height.
                vertices[faceIndex] = (vertices[i00] + vertices[i10] + vertices[i01] + vertices[i11]) * 0.25f;
                uvs[faceIndex] = (uvs[i00] + uvs[i10] + uvs[i01] + uvs[i11]) * 0.25f;

                // Four triangles per cell, each joining one cell edge to the centre in the same
                // rotational order, so every cell has the same winding.
                triangles[counter++] = i00;
                triangles[counter++] = faceIndex;
                triangles[counter++] = i10;

                triangles[counter++] = i10;
                triangles[counter++] = faceIndex;
                triangles[counter++] = i11;

                triangles[counter++] = i11;
                triangles[counter++] = faceIndex;
                triangles[counter++] = i01;

                triangles[counter++] = i01;
                triangles[counter++] = faceIndex;
                triangles[counter++] = i00;
            }

            Mesh mesh = new Mesh
            {
                vertices = vertices,
                triangles = triangles,
                uv = uvs
            };

            mesh.RecalculateNormals();
            
            return mesh;
        }
    }
}
