/*
 * Moves the camera by however far the target moved since the last frame, keeping the offset it had
 * at Awake. For example, a target step from x 2 to x 5 shifts the camera 3 along x.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private GameObject target;

    private Vector3 targetLocation;

    void Awake()
    {
        targetLocation = target.transform.position;
    }

    void Update()
    {
        Vector3 currentTargetLocation = target.transform.position;
        float offsetX = currentTargetLocation.x - targetLocation.x;
        float offsetZ = currentTargetLocation.z - targetLocation.z;
        float offsetY = currentTargetLocation.y - targetLocation.y;
        transform.position = new Vector3(transform.position.x + offsetX, transform.position.y + offsetY, transform.position.z + offsetZ);
        targetLocation = currentTargetLocation;
    }
}
