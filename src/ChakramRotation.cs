/*
 * Spins the object about its own up axis every physics step, at angularSpin degrees per second.
 */
using UnityEngine;

public class ChakramRotation : MonoBehaviour
{
    [Tooltip("Degrees per second visual spin")]
    [SerializeField] float angularSpin = 720f;
    private void FixedUpdate()
    {
        transform.Rotate(Vector3.up, angularSpin * Time.fixedDeltaTime, Space.Self);
    }
}
