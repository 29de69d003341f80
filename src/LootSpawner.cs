/*
 * Loot spawn point with a loot table, a duplicate setting and an area shape. SpawnLoot stops with
 * a warning if no table is set, and otherwise rolls a drop through LootService.GetLootDrop. The
 * editor gizmos draw the area at this transform: a sphere for Circle and a flat box for any other
 * shape.
 */
using System.Collections.Generic;
using UnityEngine;

public class LootSpawner : MonoBehaviour
{
    [Header("Loot Settings")]
    public LootTableSO lootTable;
    /// <summary>
    /// When false, each table item can drop at most once, and the drop count is capped at the table
    /// size.
    /// </summary>
    public bool allowDuplicates = true;

    [Header("Spawn Area Settings")]
    public SpawnAreaType spawnArea;

    [Tooltip("Used when shape = Circle")]
    public float circleRadius = 1f;

    [Tooltip("Used when shape = Rectangle")]
    public Vector2 rectangleSize = new Vector2(2f, 2f);

    [SerializeField] List<Loot> loots = new List<Loot>();

    /// <summary>
    /// Generates a loot drop from the assigned loot table.
    /// Loot weights and chance are defined in the assigned loot table.
    /// </summary>
    public void SpawnLoot()
    {
        if (lootTable == null)
        {
            Debug.LogWarning("LootSpawner: No loot table assigned.");
            return;
        }

        // The drop holds 3 to 5 items. Without duplicates the count is capped at the table size: a
        // two-item table with a roll of 4 gives 2 items.
        var drop = LootService.GetLootDrop(lootTable, allowDuplicates);
    }

    /// <summary>
    /// Returns a random world position inside the chosen area
    /// </summary>
    private Vector3 GetRandomPoint(Vector3 center)
    {
        if (spawnArea == SpawnAreaType.Circle)
        {
            Vector2 circle = Random.insideUnitCircle * circleRadius;
            return center + new Vector3(circle.x, 0f, circle.y);
        }
        else // Rectangle
        {
            float x = rectangleSize.x / 2f;
            float z = rectangleSize.y / 2f;

            float rx = Random.Range(-x, x);
            float rz = Random.Range(-z, z);

            return center + new Vector3(rx, 0f, rz);
        }
    }

    private void OnDrawGizmos()
    {
        // Any value other than Circle is drawn as the rectangle.
        if (spawnArea == SpawnAreaType.Circle)
        {
            Gizmos.color = new Color(0f, 1f, 1f, 0.2f);
            Gizmos.DrawSphere(transform.position, circleRadius);

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, circleRadius);
        }
        else
        {
            Gizmos.color = new Color(1f, 0.5f, 0f, 0.1f);
            // A height of 0.01 keeps the box a flat outline on the ground plane.
            Gizmos.DrawCube(transform.position,
                new Vector3(rectangleSize.x, 0.01f, rectangleSize.y));

            Gizmos.color = new Color(1f, 0.5f, 0f);
            Gizmos.DrawWireCube(transform.position,
                new Vector3(rectangleSize.x, 0.01f, rectangleSize.y));
        }
    }
}
