using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton that draws blips over a map image. It follows the local player when small and shows
/// the whole map, north up, when fullscreen.
/// </summary>
public class MinimapManager : MonoBehaviour
{
    public static MinimapManager Instance;

    [Header("References")]
    [SerializeField] private RectTransform minimapContainer;
    [SerializeField] private RectTransform mapContent;
    [SerializeField] private RectTransform iconsContainer;
    [SerializeField] private GameObject iconPrefab;
    [SerializeField] private Mask minimapMask;

    [Header("Map Settings")]
    [Tooltip("Set this as 10 * x or z coordinate value")]
    public float worldSize = 50f;

    private Dictionary<GameObject, RectTransform> activeBlips = new Dictionary<GameObject, RectTransform>();
    private bool isFullscreen = false;
    private GameObject localPlayerRef;

    [Header("Zoom Settings")]
    public float miniMapZoom = 1f;
    public float fullScreenZoom = 0.85f;

    // Store the original minimap settings
    private Vector2 defAnchorMin;
    private Vector2 defAnchorMax;
    private Vector2 defPivot;
    private Vector2 defAnchoredPosition;
    private Vector2 defSizeDelta;

    /// <summary>
    /// The container's five layout values are saved here so ToggleMapMode can restore the exact
    /// minimap layout. They must be read before the first toggle changes them.
    /// </summary>
    void Awake()
    {
        if (Instance == null) Instance = this;
        else Destroy(gameObject);

        // Store the original minimap settings
        defAnchorMin = minimapContainer.anchorMin;
        defAnchorMax = minimapContainer.anchorMax;
        defPivot = minimapContainer.pivot;
        defAnchoredPosition = minimapContainer.anchoredPosition;
        defSizeDelta = minimapContainer.sizeDelta;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            ToggleMapMode();
        }

        UpdateBlipPositions();

        if (isFullscreen)
        {
            // Fullscreen resets position and rotation every frame, overriding the player-centred
            // offset used in minimap mode.
            mapContent.anchoredPosition = Vector2.zero;
            mapContent.localScale = Vector3.one * fullScreenZoom;
            mapContent.localRotation = Quaternion.identity; // No rotation, north up
        }
        else
        {
            // Center map on the player instead of moving the actual player icon
            if (localPlayerRef != null)
            {
                Vector2 playerMapPos = WorldToMapPosition(localPlayerRef.transform.position);
                // Move background opposite to player to keep them centered
                mapContent.anchoredPosition = -playerMapPos * miniMapZoom;
            }
            mapContent.localScale = Vector3.one * miniMapZoom;
        }
    }

    void ToggleMapMode()
    {
        isFullscreen = !isFullscreen;

        if (isFullscreen)
        {
            if (minimapMask != null) minimapMask.enabled = false;

            // Expand the Minimap Container to fill the screen. 
            // You can change these values to make it smaller if needed.
            minimapContainer.anchorMin = Vector2.zero;
            minimapContainer.anchorMax = Vector2.one;
            minimapContainer.pivot = new Vector2(0.5f, 0.5f);
            // Zero offsets with 0..1 anchors stretch the container exactly over its parent.
            minimapContainer.offsetMin = Vector2.zero;
            minimapContainer.offsetMax = Vector2.zero;
        }
        else
        {
            if (minimapMask != null) minimapMask.enabled = true;

            // Restore original size automatically
            minimapContainer.anchorMin = defAnchorMin;
            minimapContainer.anchorMax = defAnchorMax;
            minimapContainer.pivot = defPivot;
            // Position and size are restored after anchors and pivot because both are measured
            // against them.
            minimapContainer.anchoredPosition = defAnchoredPosition;
            minimapContainer.sizeDelta = defSizeDelta;
        }
    }

    /// <summary>
    /// Returns a position relative to the centre of mapContent, matching blips anchored at (0.5,
    /// 0.5).
    /// </summary>
    public Vector2 WorldToMapPosition(Vector3 worldPos)
    {
        // We use the mapContent's actual size so the math is self-correcting
        float mapWidth = mapContent.rect.width;
        float mapHeight = mapContent.rect.height;

        // InverseLerp clamps, so objects beyond the world edge stick to the map edge. With
        // worldSize 50, x = 12.5 gives 0.75. On a 200-wide map that is 150 - 100 = 50.
        float normalizedX = Mathf.InverseLerp(-worldSize / 2, worldSize / 2, worldPos.x);
        float normalizedY = Mathf.InverseLerp(-worldSize / 2, worldSize / 2, worldPos.z);

        // Calculate position relative to the pivot (0.5, 0.5)
        // We subtract half the map size to shift the origin to the center
        float mapX = normalizedX * mapWidth - (mapWidth * 0.5f);
        float mapY = normalizedY * mapHeight - (mapHeight * 0.5f);
        return new Vector2(mapX, mapY);
    }

    private void UpdateBlipPositions()
    {
        foreach (var kvp in activeBlips)
        {
            // Owners destroyed by Unity compare equal to null and are skipped. Their entries stay
            // until UnregisterBlip runs.
            if (kvp.Key == null) continue;

            // Calculate position relative to the Map image
            Vector3 worldPos = kvp.Key.transform.position;
            RectTransform blip = kvp.Value;

            blip.anchoredPosition = WorldToMapPosition(worldPos);

            // Yaw is clockwise seen from above, while UI Z rotation is counter-clockwise. So yaw
            // 90 (facing +X) becomes Z -90 and the icon points right.
            if (kvp.Key.CompareTag("Player"))
            {
                // Get the Y rotation (0° at +Z, increases clockwise)
                float yRotation = kvp.Key.transform.eulerAngles.y;

                // Rotate the icon on the minimap in the opposite direction
                blip.localEulerAngles = new Vector3(0, 0, -yRotation);
            }
        }
    }

    public void RegisterBlip(GameObject owner, Sprite icon, Color color, bool isLocalPlayer)
    {
        // A second registration for the same owner is ignored, so the first icon and colour are
        // kept.
        if (activeBlips.ContainsKey(owner)) return;

        GameObject blipObj = Instantiate(iconPrefab, iconsContainer);
        RectTransform rt = blipObj.GetComponent<RectTransform>();
        Image img = blipObj.GetComponent<Image>();
        // The centre anchor makes anchoredPosition an offset from the container's centre, as
        // WorldToMapPosition expects.
        rt.sizeDelta = new Vector2(20, 20);
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        img.sprite = icon;
        img.color = color;

        if (isLocalPlayer)
        {
            // Whichever local player registered last becomes the one the minimap follows.
            localPlayerRef = owner;
            blipObj.transform.SetAsLastSibling(); // Higher priority on top
        }

        activeBlips.Add(owner, rt);
    }

    public void UnregisterBlip(GameObject owner)
    {
        // Unknown owners are ignored. The blip may already be gone, which Unity's null check
        // catches before Destroy.
        if (activeBlips.ContainsKey(owner))
        {
            if(activeBlips[owner] != null)
                Destroy(activeBlips[owner].gameObject);

            activeBlips.Remove(owner);
        }
    }
}
