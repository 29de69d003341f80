using Assets.Scripts.ClientNetcode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an ability with "Purchased" if already owned, otherwise "Buy"
/// </summary>
public class AbilityCard : MonoBehaviour
{
    [SerializeField] private RawImage icon;
    [SerializeField] private TMP_Text weaponName;
    [SerializeField] private TMP_Text weaponDamage;
    [SerializeField] private TMP_Text status;

    [SerializeField] private Ability ability;
    [SerializeField] private PlayerController playerController;

    public void SetData(PlayerController playerController,Ability ability)
    {
        this.playerController = playerController;
        this.ability = ability;
        icon.texture = ability.data.icon;
        weaponName.text = ability.data.displayName;
        weaponDamage.text = ability.data.valueB.ToString();

        if (ability.isPurchased)
        {
            status.text = "Purchased";
        }
        else
        {
            status.text = "Buy";
        }
    }
    
    /// <summary>
    /// Sends a purchase only when the ability is not owned and spirit is at least the cost. The
    /// status text stays unchanged until SetData runs again.
    /// </summary>
    public void OnClickBuy()
    {
        if (!ability.isPurchased && playerController.GetSpirit() >= ability.data.cost)
        {
            // Both values are cast to byte, so anything above 255 wraps.
            RpcActionAbilityPurchase rpcActionAbilityPurchase = new RpcActionAbilityPurchase()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
                ability = (byte)ability.ind
            };
            
            GameManager.Instance.AbilityPurchaseSent(rpcActionAbilityPurchase);
        }
    }
}
