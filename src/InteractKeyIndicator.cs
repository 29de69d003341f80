using UnityEngine;

/// <summary>
/// Touch interact button, shown on screen over the anchor of the tower or loot the local player
/// stands at.
/// </summary>
public class InteractKeyIndicator : AndroidButton
{
    private Transform placeLocation;

    public void SetPlaceLocation(Transform location)
    {
        placeLocation = location;
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        transform.position = Camera.main.WorldToScreenPoint(placeLocation.position);
    }
}
