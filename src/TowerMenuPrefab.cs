/*
 * One row of a tower menu. SetData fills the name and price labels, shows or hides a blocking
 * overlay, and stores the tower, item, player and menu the row belongs to. The buy button turns
 * those into a tower-buy request and hands it to GameManager.
 */
using UnityEngine;
using TMPro;

public class TowerMenuPrefab : MonoBehaviour
{
    [SerializeField] private byte towerClientId;
    [SerializeField] private TMP_Text towerMenuName;
    [SerializeField] private TMP_Text towerMenuPrice;
    [SerializeField] private GameObject disableLayer;
    [SerializeField] private TowerItem towerItem;
    [SerializeField] private PlayerController playerController;
    [SerializeField] private TowerMenu towerMenuTab;
    public void SetData(byte towerClientId, string towerName, string towerPrice, TowerItem towerItem, PlayerController playerController, TowerMenu towerMenu, bool disable)
    {
        towerMenuName.text = towerName;
        towerMenuPrice.text = towerPrice;
        disableLayer.SetActive(disable);
        this.towerClientId = towerClientId;
        this.towerItem = towerItem;
        this.playerController = playerController;
        this.towerMenuTab = towerMenu;
    }
    /// <summary>
    /// Needs SetData first, because the item type and the player team come from the stored
    /// references; the buying client is always the local one.
    /// </summary>
    public void OnClickBuy()
    {
        Debug.Log("Buy");
        var rpcAction = new Assets.Scripts.ClientNetcode.RpcActionTowerBuy()
        {
            towerClientId = this.towerClientId,
            clientId = Player.Data.Client,
            towerType = towerItem.type,
            teamType = playerController.GetPlayerTeam(),
        };
        GameManager.Instance.TowerBuySent(rpcAction);
    }
}
