using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Full-screen map that can be dragged and zoomed; content is clamped so it cannot leave the
/// viewport.
/// </summary>
public class BigMap : MonoBehaviour, IDragHandler
{
    [Header("Map UI")]
    [SerializeField] private RectTransform viewport;
    [SerializeField] private RectTransform mapRect;

    [Header("Zoom")]
    [SerializeField] private float zoomSpeed = 0.2f;
    /// <summary>
    /// With equal min and max zoom the scale stays fixed at 3.
    /// </summary>
    [SerializeField] private float minZoom = 3;
    [SerializeField] private float maxZoom = 3;
    [SerializeField] private float drag = 1;

    [Header("World Mapping")]
    [SerializeField] private BoxCollider worldBounds;

    private void Start()
    {
        Clamp();
    }

    public void State(bool state)
    {
        gameObject.SetActive(state);

        if (state)
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
    }

    public bool State()
    {
        return gameObject.activeSelf;   
    }

    /// <summary>
    /// Scroll is read once a frame, as Input updates it.
    /// </summary>
    private void Update()
    {
        HandleZoom();
    }

    void HandleZoom()
    {
        float scroll = Input.mouseScrollDelta.y;
        if (scroll == 0) return;

        float scale = mapRect.localScale.x;
        scale += scroll * zoomSpeed;
        scale = Mathf.Clamp(scale, minZoom, maxZoom);

        mapRect.localScale = Vector3.one * scale;
        Clamp();
    }

    public void OnDrag(PointerEventData eventData)
    {
        mapRect.anchoredPosition += eventData.delta * drag;
        Clamp();
    }

    /// <summary>
    /// Keeps mapRect covering the viewport. Example: width 1000 at scale 3 in a 1920 view allows x
    /// from -540 to 540. A map smaller than the view is held centred.
    /// </summary>
    void Clamp()
    {
        Vector2 scaledSize = mapRect.sizeDelta * mapRect.localScale.x;
        Vector2 view = viewport.sizeDelta;

        float limitX = Mathf.Max(0, (scaledSize.x - view.x) / 2);
        float limitY = Mathf.Max(0, (scaledSize.y - view.y) / 2);

        Vector2 pos = mapRect.anchoredPosition;
        pos.x = Mathf.Clamp(pos.x, -limitX, limitX);
        pos.y = Mathf.Clamp(pos.y, -limitY, limitY);

        mapRect.anchoredPosition = pos;
    }

    /// <summary>
    /// Converts world position to map UI space position
    /// </summary>
    public Vector2 WorldToMapPosition(Vector3 worldPos)
    {
        Bounds b = worldBounds.bounds;

        // Normalize world position into 0-1 range
        float u = Mathf.InverseLerp(b.min.x, b.max.x, worldPos.x);
        float v = Mathf.InverseLerp(b.min.z, b.max.z, worldPos.z);

        // Convert normalized position to map rect space
        Vector2 size = mapRect.sizeDelta;
        return new Vector2((u - 0.5f) * size.x, (v - 0.5f) * size.y);
    }

    /// <summary>
    /// Converts a world-space Y rotation to map-space rotation.
    /// Useful for showing the player arrow direction.
    /// </summary>
    public float WorldRotationToMap(float worldYRotation)
    {
        // Many minimaps flip left/right, so we negate
        return -worldYRotation;
    }

    public RectTransform GetContent()
    {
        return mapRect;
    }

    /// <summary>
    /// After the 180 degree turn, the drag is reversed so the map still follows the pointer.
    /// </summary>
    public void RotateMap()
    {
        transform.eulerAngles = new Vector3(0, 0, 180);
        drag = -1;
    }
}
