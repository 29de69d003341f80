/*
 * A Tower whose interact menu opens the shop UI for the interacting player instead of the tower
 * menu.
 */
using Assets.Scripts.ClientNetcode;
public class Shop : Tower
{

    public override void ShowMenu(PlayerController player)
    {
        GameManager.Instance.GetUIController().ShopMenu(player);     
    }
}
