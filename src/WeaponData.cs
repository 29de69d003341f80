using UnityEngine;

[CreateAssetMenu(menuName = "Game/Weapon Data")]
public class WeaponData : ScriptableObject
{
    public string weaponName;
    public WeaponCategory category;

    // Visual representation
    public GameObject weaponPrefab;     // Inspector weapon model

    // UI Info
    public Sprite icon;

    [Header("Stats")]
    public float damage = 25f;
    public float fireRate = 1f;
    public int magazineSize = 1;
    public float reloadTime = 1f;
    public float range = 30f;
    public float projectileSpeed = 60f;           // Only used if hitscan == false
    public int maxAmmo = 60;                // For limited ammo systems

    [Header("Behavior Flags")]
    public bool isHitscan = true;            // true = ray cast, false = projectile
    /// <summary>
    /// ~0 sets every bit, so by default all 32 layers can be hit.
    /// </summary>
    public LayerMask hitMask = ~0;           // Layers that the weapon can hit
    public bool canAltFire;

    public float spread;                     // Spread for projectile bullets
}
