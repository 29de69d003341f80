/*
 * Turns its icon toward the main camera every frame and destroys the whole object stayTime seconds
 * after Start.
 */
using UnityEngine;

public class HitIndicator : MonoBehaviour
{
    [SerializeField] private Transform cam;
    [SerializeField] private Transform icon;

    [SerializeField] float stayTime;
    void Start()
    {
        cam = Camera.main.transform;
        Destroy(gameObject, stayTime);
    }

    private void Update()
    {
        if (cam != null)
        {
            icon.LookAt(cam.position);
        }
    }
}
