/*
 * On Start, asks each assigned spawner in array order to spawn its loot.
 */
using UnityEngine;

public class LootManager : MonoBehaviour
{
    [SerializeField] private LootSpawner[] lootSpawners;

    private void Start()
    {
        foreach (var spawner in lootSpawners)
        {
            spawner.SpawnLoot();
        }
    }
}
