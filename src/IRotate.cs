/*
 * Rotation contract set up with a Transform and optional Camera, then driven by parameterless
 * Tick.
 */
using UnityEngine;

public interface IRotate
{
    void Initialize(Transform playerTransform, Camera cam = null);
    void Tick();
}
