/*
 * A melee hit area that reacts to trigger contacts only during a timed window. Activate opens the
 * window for hold seconds. While the window is open, any contact shakes the camera when the owner
 * is the local player.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering;
using Assets.Scripts.ClientNetcode;

[RequireComponent(typeof(Collider))]
public class MeleeHitbox : MonoBehaviour
{
    [SerializeField] private bool active;
    [SerializeField] private PlayerController owner;
    [SerializeField] private CinemachineImpulseSource cameraShake;
    [SerializeField] private float hold;

    public void SetData(PlayerController playerController)
    {
        this.owner = playerController;
    }
    /// <summary>
    /// Each call starts its own window, so with overlapping calls the earlier timer can close the
    /// window before the later one ends.
    /// </summary>
    public void Activate()
    {
        StartCoroutine(Deactivate(hold));
    }
    IEnumerator Deactivate(float sec)
    {
        active = true;
        yield return new WaitForSeconds(sec);
        active = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!active)
        {
            return;
        }

        if (owner.GetPlayerType() == PlayerType.OurPlayer && cameraShake != null)
        {
            cameraShake.GenerateImpulse();
        } 

        PlayerController player = other.transform.GetComponent<PlayerController>();

        if (player != null && owner != null)
        {
            if (player == owner) return;
        }
    }
}
