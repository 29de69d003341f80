// Stand-in for Unity namespaces that src/ imports without using anything from them (render
// pipeline, playables, animation rigging, serialization): not Unity. A namespace exists in a
// built assembly only through its types, so each holds one small type of it.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        [SerializeField] private float m_Weight = 1f;
        public float weight { get => m_Weight; set => m_Weight = value; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
