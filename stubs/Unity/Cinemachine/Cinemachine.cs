// Stand-in for the Cinemachine package (Unity.Cinemachine): not Unity's package. The components
// keep the values set on them; they do not move the camera, and impulses shake nothing.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct InputAxis
    {
        public float Value;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        [SerializeField] private Transform m_Follow;
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
    }

    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public InputAxis HorizontalAxis;
        public InputAxis VerticalAxis;
    }

    public class CinemachineInputAxisController : MonoBehaviour { }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>Unity shakes the camera here; nothing is drawn, so there is nothing to shake.</summary>
        public void GenerateImpulse() { }
    }
}
