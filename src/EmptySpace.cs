/*
 * An empty build spot whose map icon always takes the player colour, whoever owns it.
 */
using UnityEngine;
public class EmptySpace : Tower
{
    public override void SetLocation()
    {
        mapIcon.GetComponent<UnityEngine.UI.Image>().color = myPlayerColor;
    }
}
