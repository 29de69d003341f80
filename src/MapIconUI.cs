using UnityEngine;

/// <summary>
/// Keeps a UI icon on its target's map position each frame.
/// </summary>
public class MapIconUI : MonoBehaviour
{
    public Transform target;        // player transform
    public RectTransform icon;      // this UI icon
    public BigMap bigMap;           // reference to map script

    private void Update()
    {
        icon.anchoredPosition = bigMap.WorldToMapPosition(target.position);
    }
}
