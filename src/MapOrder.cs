/*
 * Serializable record of a map order: who gave it, its source and target icons, and its color.
 */
using System;
using UnityEngine;

[Serializable]
public class MapOrder
{
    public PlayerController OrderGiver;
    public LocationIcon FromLocation;
    public LocationIcon ToLocation;

    public Color OrderColor;
}
