/*
 * Contract set up with a PlayerController and CharacterController, then given each
 * RpcActionStatusEffect through ApplyStatus.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public interface IStatusAffectable
{
    void Initialize(PlayerController playerController, CharacterController cc);
    void ApplyStatus(RpcActionStatusEffect effect);
}
