// Stand-in for Unity's cameras, renderers, particles, canvases and gizmos: not Unity. Nothing is
// drawn; the components keep the values set on them, and the camera projects points for real.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A perspective camera looking along its forward axis, on a 1920 × 1080 screen.</summary>
    public class Camera : Behaviour
    {
        private const float PixelWidth = 1920f, PixelHeight = 1080f, NearClipPlane = 0.3f;
        [SerializeField] private float m_FieldOfView = 60f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main =>
            Engine.objects.Where(g => g.Live && g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        private float HalfHeight => MathF.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>A ray from the near plane through the viewport point ((0, 0) bottom left, (1, 1) top right).</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            var local = new Vector3((pos.x - 0.5f) * 2f * HalfHeight * PixelWidth / PixelHeight, (pos.y - 0.5f) * 2f * HalfHeight, 1f);
            return new Ray(transform.position + transform.rotation * (local * NearClipPlane), transform.rotation * local);
        }

        /// <summary>Viewport x and y, and z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(0.5f + v.x / (2f * v.z * HalfHeight * PixelWidth / PixelHeight), 0.5f + v.y / (2f * v.z * HalfHeight), v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>Unity brings layouts up to date here; there is no layout to compute.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private bool ownCopies;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>On first use each renderer gets its own copies of its materials, as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownCopies) m_Materials = m_Materials.Select(m => m == null ? null : new Material(m)).ToArray();
                ownCopies = true;
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = (Material[])value.Clone();
                ownCopies = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    /// <summary>Keeps whether it plays; no particles.</summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;

        public struct MainModule
        {
            internal ParticleSystem system;
            /// <summary>Seconds one cycle of the system lasts.</summary>
            public float duration => system.m_Duration;
        }

        public MainModule main => new MainModule { system = this };
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>Editor drawing: nothing is drawn in a player.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
