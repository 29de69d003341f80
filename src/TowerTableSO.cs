using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every tower type that can be placed, with its cost and its team A and team B prefabs.
/// </summary>
[CreateAssetMenu(menuName = "Game/Tower Table")]
public class TowerTableSO : ScriptableObject
{
    public List<TowerItem> Items = new List<TowerItem>();
}
