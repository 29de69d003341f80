/*
 * Abstract base for abilities: it stores the data asset, owning player and index, and makes each
 * subclass handle down, hold and up input for a primary and a Secondry action.
 */
using JetBrains.Annotations;
using UnityEngine;

public abstract class Ability
{
    /// <summary>
    /// Subclasses cast this to byte in their network messages, so values above 255 wrap.
    /// </summary>
    public int ind;
    public bool isPurchased;
    public AbilityData data { get; private set; }
    protected PlayerController owner;
    protected MonoBehaviour ownerMono;

    public Ability(AbilityData data, PlayerController owner, int ind)
    {
        this.data = data;
        this.owner = owner;
        this.ind = ind;
        ownerMono = owner.GetComponent<MonoBehaviour>();
    }

    public abstract void PrimaryAbilityDown();
    public abstract void PrimaryAbilityHold();
    public abstract void PrimaryAbilityUp();

    public abstract void SecondryAbilityDown();
    public abstract void SecondryAbilityHold();
    public abstract void SecondryAbilityUp();
}
