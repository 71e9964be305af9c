// Stand-in for UnityEngine's camera, mesh, renderer, material, animator and audio components
// (Unity is not here): nothing is drawn or heard; they keep the values the scripts give them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Sees a fixed 1920x1080 screen with a vertical field of view of 60 degrees.
    /// </summary>
    public class Camera : Behaviour
    {
        private const float Width = 1920f, Height = 1080f;

        /// <summary>
        /// The first enabled camera on an active object in a scene.
        /// </summary>
        public static Camera main => Player.s_objects
            .Where(go => !go._prefab && go.activeInHierarchy)
            .SelectMany(go => go._components.OfType<Camera>())
            .FirstOrDefault(camera => camera._enabled);

        /// <summary>
        /// The ray from the camera through a screen point (pixels, origin bottom left).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = MathF.Tan(30f * Mathf.Deg2Rad);
            var direction = new Vector3((position.x / Width * 2 - 1) * tan * Width / Height, (position.y / Height * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private int[] _triangles = Array.Empty<int>();

        /// <summary>
        /// Reading gives a copy; changes count once assigned back.
        /// </summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set => _vertices = (Vector3[])value.Clone();
        }

        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => _triangles = (int[])value.Clone();
        }

        public Vector2[] uv { get; set; }

        /// <summary>
        /// Nothing reads normals without a renderer, so there is nothing to compute.
        /// </summary>
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        [NonSerialized]
        private Material _material;

        /// <summary>
        /// This renderer's own material, made on first use, so tinting it tints no other renderer.
        /// </summary>
        public Material material => _material ??= new Material();
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Keeps the parameters it is given; no state machine runs.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, float> _values = new();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261u;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return hash;
            }
        }

        public void SetFloat(int id, float value) => _values[id] = value;
        public void SetTrigger(string name) => _values[StringToHash(name)] = 1;
        public bool GetBool(string name) => _values.GetValueOrDefault(StringToHash(name)) != 0;
    }

    /// <summary>
    /// Made with new AudioClip { name = ... } in the stand-in.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public bool LoadAudioData() => true;
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        /// <summary>
        /// Logs the clip, where it plays and how loud.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Debug.Log($"PlayOneShot {clip.name} on {gameObject.name} at {transform.position} volume {volume:0.##}");
    }
}
