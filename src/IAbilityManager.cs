/*
 * Contract for ability managers, set up with a PlayerController and its Animator.
 */
using UnityEngine;

public interface IAbilityManager
{
    public void Initialize(PlayerController playerController, Animator animator);
}
