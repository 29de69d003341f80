/*
 * Card for one weapon slot. SetData stores the owner, the slot and its index, then shows the
 * slot's icon, name and damage, with Equip or Unequip text depending on whether the slot is
 * equipped. Equip asks the owner's weapon manager to switch: to the card's index, or to index 0 if
 * the slot is already equipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryWeaponCard : MonoBehaviour
{
    [SerializeField] RawImage icon;
    [SerializeField] TMP_Text weaponName;
    [SerializeField] TMP_Text weaponDamage;
    [SerializeField] TMP_Text equipText;

    [SerializeField] int currentWeaponInd;
    [SerializeField] PlayerController owner;
    [SerializeField] WeaponSlot weaponSlot;

    public void SetData(PlayerController owner, WeaponSlot weaponSlot, int currentWeaponInd)
    {
        this.owner = owner;
        this.weaponSlot = weaponSlot;
        this.currentWeaponInd = currentWeaponInd;

        icon.texture = weaponSlot.GetIcon();
        weaponName.text = weaponSlot.WeaponName();
        weaponDamage.text = weaponSlot.Damage().ToString();

        if (weaponSlot.IsEquiped())
        {
            equipText.text = "Unequip";
        }
        else
        {
            equipText.text = "Equip";
        }
    }

    public void Equip()
    {
        if (weaponSlot.IsEquiped())
        {
            // To unequip, the card switches to slot index 0.
            owner.GetWeaponManager().WeaponSwitch_Server(0);
        }
        else
        {
            owner.GetWeaponManager().WeaponSwitch_Server(currentWeaponInd);
        }
    }
}
