/*
 * Inventory panel for the current player. State shows or hides it, frees the cursor while it is
 * open and locks it when closed, and rebuilds the weapon cards each time. Each purchased weapon
 * slot gets a card, and so does the shield if it is purchased. OnClickLeave opens a confirmation
 * popup whose Yes button asks GameManager for game over.
 */
using UnityEngine;

public class Inventory : MonoBehaviour
{
    [SerializeField] InventoryWeaponCard weaponCardPrefab;
    [SerializeField] Transform weaponContent;

    [SerializeField] InventoryReward rewardPrefab;
    [SerializeField] Transform rewardContent;

    public void SetWeapons()
    {
        if(GameManager.Instance.GetCurrentPlayer() == null)
        {
            return;
        }

        // Destroy takes effect at the end of the frame, so childCount and the child indices do not
        // shift while this loop runs.
        for (int i = 0; i < weaponContent.childCount; i++)
        {
            Destroy(weaponContent.GetChild(i).gameObject);
        }

        int weaponInd = 0;
        foreach (var data in GameManager.Instance.GetCurrentPlayer().GetWeaponManager().GetWeaponSlot())
        {
            if (data.weaponType != WeaponType.None)
            {
                if (data.IsPurchased())
                {
                    InventoryWeaponCard card = Instantiate(weaponCardPrefab, weaponContent);
                    card.SetData(GameManager.Instance.GetCurrentPlayer(), data, weaponInd);
                }

            }
            // The counter also advances for empty and unpurchased slots, so each card gets its
            // slot's real index. The shield gets the index after the last slot: with 3 slots, that
            // is 3.
            weaponInd++;
        }

        if (GameManager.Instance.GetCurrentPlayer().GetWeaponManager().Shield().IsPurchased())
        {
            InventoryWeaponCard card = Instantiate(weaponCardPrefab, weaponContent);
            card.SetData(GameManager.Instance.GetCurrentPlayer(), GameManager.Instance.GetCurrentPlayer().GetWeaponManager().Shield(), weaponInd);
        }
    }

    public void State(bool state)
    {
        gameObject.SetActive(state);

        if (state)
        {
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
        }

        // Runs on close as well as on open.
        SetWeapons(); 
    }

    public bool State()
    {
        return gameObject.activeSelf;
    }

    public void SetReward()
    {
    }

    public void OnClickLeave()
    {
        GameObject p = Instantiate(Resources.Load<GameObject>("Popup/Popup"));
        // The No button gets a null callback, so it only closes the popup.
        p.GetComponent<Popup>().ShowPopup("Game Over?", "Are you sure you want to Game Over?", "Yes", "No", false, ()=> {
            GameManager.Instance.RpcActionRequestGameOver();
        }, null);
    }
}
