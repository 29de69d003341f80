/*
 * Fills a tower menu from the GameManager's tower table. Each card is told the tower's client id,
 * type name, cost, table entry and whether the player cannot afford it. Escape or CloseTab
 * destroys the whole menu object and locks the cursor again.
 */
using UnityEngine;

public class TowerMenu : MonoBehaviour
{
    [SerializeField] private TowerMenuPrefab towerMenuPrefab;
    [SerializeField] private Transform content;

    /// <summary>
    /// Lists every tower type except Empty, Cheif, General and Soldier. The last argument is true
    /// when spirit is below cost, so equal spirit counts as affordable.
    /// </summary>
    public void SetData(byte towerClientId,PlayerController playerController)
    {
        Cursor.lockState = CursorLockMode.None;
        foreach (var x in GameManager.Instance.GetTowerTable().Items)
        {
            if (x.type != TowerType.Empty && x.type != TowerType.Cheif && x.type != TowerType.General && x.type != TowerType.Soldier)
            {
                if (playerController.GetSpirit() >= x.cost)
                {
                    Instantiate(towerMenuPrefab,content).SetData(towerClientId,x.type.ToString(), x.cost.ToString(),x,playerController,this,false);
                }
                else
                {
                    Instantiate(towerMenuPrefab,content).SetData(towerClientId,x.type.ToString(), x.cost.ToString(),x,playerController,this,true);
                }
            }
        }
    }

    /// <summary>
    /// A call with only two arguments resolves to the overload above, because C# prefers the
    /// candidate that needs no default values, so this one runs only when rebuild is passed. It
    /// adds a card for the player's current tower type and then cards for the same purchasable
    /// types, so a current type that is also purchasable gets two cards.
    /// </summary>
    public void SetData(byte towerClientId,PlayerController playerController,bool rebuild = false)
    {
        Cursor.lockState = CursorLockMode.None;

        foreach (var x in GameManager.Instance.GetTowerTable().Items)
        {
            if (x.type.Equals(playerController.GetTowerType()))
            {
                if (playerController.GetSpirit() >= x.cost)
                {
                    Instantiate(towerMenuPrefab, content).SetData(towerClientId,x.type.ToString(), x.cost.ToString(), x, playerController, this,false);
                }
                else
                {
                    Instantiate(towerMenuPrefab, content).SetData(towerClientId,x.type.ToString(), x.cost.ToString(), x, playerController, this,true);
                }
            }

            if (x.type != TowerType.Empty && x.type != TowerType.Cheif && x.type != TowerType.General &&
                x.type != TowerType.Soldier)
            {
                if (playerController.GetSpirit() >= x.cost)
                {
                    Instantiate(towerMenuPrefab, content).SetData(towerClientId,x.type.ToString(), x.cost.ToString(), x, playerController, this,false);
                }
                else
                {
                    Instantiate(towerMenuPrefab, content).SetData(towerClientId,x.type.ToString(), x.cost.ToString(), x, playerController, this,true);
                }
            }
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseTab();
        }
    }
    
    public void CloseTab()
    {
            Cursor.lockState = CursorLockMode.Locked;

        // Destroying the object removes every card with it, so the menu must be created again to
        // reopen.
        Destroy(gameObject);
    }
}
