/*
 * An empty MonoBehaviour, plus TowerItem: the serializable shop entry that pairs a tower type and
 * cost with one prefab per team.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public class TowerSpawner : MonoBehaviour
{
  
}

[System.Serializable]
public class TowerItem
{
    public TowerType type;
    public int cost;
    public Tower TeamAPrefab;
    public Tower TeamBPrefab;
}
