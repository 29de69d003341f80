/*
 * Fills a shop panel for one player with a card for each weapon slot whose type is not None, one
 * for the shield and one for each ability. It also shows or hides the panel together with the
 * cursor lock. SetData both opens the panel and rebuilds its content, so calling it again
 * refreshes every card's Purchased or Buy text.
 */
using UnityEngine;

/// <summary>
/// Shows cards for the player's weapons, the shield and the abilities
/// </summary>

public class ShopMenu : MonoBehaviour
{
    [SerializeField] private WeaponCard weaponCardPrefab;
    [SerializeField] private AbilityCard abilityCardPrefab;
    [SerializeField] private Transform weaponContent;
    
    public void SetData(PlayerController playerController)
    {   
        gameObject.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        
        // Remove older content
        for (int i = 0; i < weaponContent.childCount; i++)
        {
            Destroy(weaponContent.GetChild(i).gameObject);
        }
        
        foreach (var w in playerController
                     .GetWeaponManager()
                     .GetWeaponSlot())
        {
            
            // Slots of type None get no card.
            if (w.weaponType != WeaponType.None )
            {
                WeaponCard weaponCard = Instantiate(weaponCardPrefab, weaponContent);
                weaponCard.SetData(playerController, w);
            }
        }
        
        // add shield manually
        WeaponCard shield = Instantiate(weaponCardPrefab, weaponContent);
        shield.SetData(playerController, playerController.GetWeaponManager().Shield());
            
        foreach (var ability in playerController
                     .GetAbilityManager()
                     .GetAbilities())
        {
            AbilityCard abilityCard = Instantiate(abilityCardPrefab, weaponContent);
            abilityCard.SetData(playerController,ability);    
        }
    }

    /// <summary>
    /// Opening frees the cursor and closing locks it, so the panel's visibility and the cursor
    /// state change together.
    /// </summary>
    public void State(bool state)
    {
        gameObject.SetActive(state);
        if (state)
        {
            Cursor.lockState = CursorLockMode.None;        // Unlock and make the cursor visible
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;        // Lock the cursor
        }
    }

    public bool State()
    {
        return gameObject.activeSelf;
 }
}
