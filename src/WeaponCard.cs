using Assets.Scripts.ClientNetcode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a weapon with "Purchased" if already owned, otherwise "Buy"
/// </summary>
public class WeaponCard : MonoBehaviour
{
    [SerializeField] private RawImage icon;
    [SerializeField] private TMP_Text weaponName;
    [SerializeField] private TMP_Text weaponDamage;
    [SerializeField] private TMP_Text status;
    [SerializeField] private WeaponSlot weaponSlot;
    [SerializeField] private PlayerController playerController;

    public void SetData(PlayerController playerController,WeaponSlot weaponSlot)
    {
        this.playerController = playerController;
        this.weaponSlot = weaponSlot;
        icon.texture = weaponSlot.GetIcon();
        weaponName.text = weaponSlot.WeaponName();
        weaponDamage.text = weaponSlot.Damage().ToString();
        if (weaponSlot.IsPurchased())
        {
            status.text = "Purchased";
        }
        else
        {
            status.text = "Buy";
        }
    }
    
    /// <summary>
    /// Requires spirit at least the cost, as the tower menu does. The card keeps showing Buy until
    /// SetData runs again.
    /// </summary>
    public void OnClickBuy()
    {
        if (!weaponSlot.IsPurchased() && playerController.GetSpirit() >= weaponSlot.GetCost())
        {
            
            // clientId is cast to byte, so ids above 255 wrap.
            RpcActionWeaponPurchase rpcActionWeaponPurchase = new RpcActionWeaponPurchase()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
                weaponType = weaponSlot.weaponType
            };
            
            GameManager.Instance.WeaponPurchaseSent(rpcActionWeaponPurchase);
        }
    }
}
