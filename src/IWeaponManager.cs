/*
 * Contract for weapon managers, set up with a PlayerController and its Animator.
 */
using UnityEngine;

public interface IWeaponManager
{
    public void Initialize(PlayerController player, Animator animator);
}
