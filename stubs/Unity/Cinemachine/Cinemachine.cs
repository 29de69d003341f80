// Stand-in for the Cinemachine package (Unity.Cinemachine): not Unity's package. The input axis
// controller turns the orbit with the mouse, and each frame after the scripts' updates the Main
// Camera is put on the orbit around Follow, looking at it. Nothing else: impulses shake nothing.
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

        private const float Distance = 4f;

        /// <summary>Behind Follow at yaw HorizontalAxis and pitch VerticalAxis (degrees), as the camera brain places the Main Camera.</summary>
        private void LateUpdate()
        {
            var orbital = GetComponent<CinemachineOrbitalFollow>();
            Camera main = Camera.main;
            if (m_Follow == null || orbital == null || main == null) return;
            Quaternion orbit = Quaternion.Euler(orbital.VerticalAxis.Value, orbital.HorizontalAxis.Value, 0f);
            main.transform.position = m_Follow.position - orbit * Vector3.forward * Distance;
            main.transform.LookAt(m_Follow.position);
        }
    }

    public class CinemachineOrbitalFollow : MonoBehaviour
    {
        public InputAxis HorizontalAxis;
        public InputAxis VerticalAxis;
    }

    public class CinemachineInputAxisController : MonoBehaviour
    {
        /// <summary>While enabled: one degree of orbit per unit of mouse axis; moving the mouse up lowers the pitch.</summary>
        private void Update()
        {
            var orbital = GetComponent<CinemachineOrbitalFollow>();
            if (orbital == null) return;
            orbital.HorizontalAxis.Value += Input.GetAxis("Mouse X");
            orbital.VerticalAxis.Value -= Input.GetAxis("Mouse Y");
        }
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>Unity shakes the camera here; nothing is drawn, so there is nothing to shake.</summary>
        public void GenerateImpulse() { }
    }
}
