/*
 * Contract for objects reacting to a hit, given the hit point and surface normal.
 */
using UnityEngine;

namespace GarvaTra.ElementalVFX
{
    public interface IHittable
    {
        void OnHit(Vector3 hitPoint, Vector3 normal);
    }
}
