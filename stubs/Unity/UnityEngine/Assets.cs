// Stand-in for Unity's assets (Resources, Texture, Sprite, Material): not Unity. There are no asset
// files: the host registers what Resources.Load finds and builds blank placeholder art.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>The host's part: the asset that lives at path under a Resources folder.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        /// <summary>The asset registered for path, or null when there is none of that type.</summary>
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var asset) ? asset as T : null;
    }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class Material : Object
    {
        [SerializeField] private Color m_Color = Color.white;

        /// <summary>A blank material (Unity makes one from a shader; there are none here).</summary>
        public Material() { }

        internal Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
        }

        public Color color { get => m_Color; set => m_Color = value; }
    }
}
