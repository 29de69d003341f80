/*
 * A placeable building that players interact with. SetData creates its health bar (except for
 * empty spaces) and a map icon, trigger enter and exit track the local-side players inside it, and
 * Update opens the menu on interact and keeps the map icon on the tower's position and heading. An
 * owning player, when one is given, decides the icon colour, who may open the menu and who gets
 * the rebuild menu. Damage flashes a material colour, SetHealth stores and displays health, and
 * Remove tears down the icon, bar, menu and owner link before destroying the tower. Subclasses
 * override ShowMenu and SetLocation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Tower : MonoBehaviour
{

    /// <summary>
    /// Stored as a byte. SetData casts the player's id down, which in the default unchecked context
    /// keeps only the low 8 bits, so an id of 300 would become 44.
    /// </summary>
    [SerializeField] private byte clientId;
    [SerializeField] private Team playerTeam;
    [SerializeField] private TowerType towerType;
    [SerializeField] private Transform indicatorLocation;
    [SerializeField] private TowerMenu towerMenuPrefab;
    [SerializeField] private TowerMenu towerMenu;

    [SerializeField] private TowerHealth towerHealthPrefab;
    [SerializeField] private TowerHealth towerHealth;
    [SerializeField] private Transform healthLoc;
    [SerializeField] private float health;

    public Transform PlayerSpawnPosition;

    [SerializeField] LocationIcon mapIconPrefab;
    public LocationIcon mapIcon;
    public Color myPlayerColor;
    [SerializeField] private Color teamColor;

    private Camera cam;
    [SerializeField] private bool rebuild;

    /// <summary>
    /// Players currently inside the trigger, each listed once; Turret aims at the first entry.
    /// </summary>
    public List<PlayerController> players = new List<PlayerController>();

    /// <summary>
    /// The owner, set by SetData(PlayerController) or SetPlayerController; Remove takes this tower
    /// off the owner's tower list.
    /// </summary>
    [SerializeField] private PlayerController mainPlayer;

    [Header("Health References")]
    [SerializeField] private int matInd;
    [SerializeField] private float damageWaitTime;
    [SerializeField] private Color defaultColor;
    [SerializeField] private Color damageColor;
    [SerializeField] private MeshRenderer meshRenderer;
    /// <summary>
    /// Kept so that a new hit can stop the previous flash before starting another.
    /// </summary>
    [SerializeField] private Coroutine damageCoroutine;

    [SerializeField] private VfxDestroyWithDelay destroyVfxPrefab;

    public void Start()
    {

        // The base colour is read once here and restored after each damage flash. Reading
        // materials gives this renderer its own material instances, so the tint stays on this
        // tower.
        if(meshRenderer != null)
        {
            this.defaultColor = meshRenderer.materials[matInd].color;
        }
    }
    /// <summary>
    /// Used when no owning player is known; mainPlayer stays null, so SetLocation gives the icon
    /// the team colour.
    /// </summary>
    public void SetData()
    {

        if (towerType != TowerType.Empty)
        {
            towerHealth = Instantiate(towerHealthPrefab, GameManager.Instance.GetUIController().GetHealthUI().transform);
            towerHealth.gameObject.SetActive(false); // Hide initially
        }

        //Map
        mapIcon = Instantiate(mapIconPrefab, GameManager.Instance.GetBigMap().GetContent());
        mapIcon.SetTower(this);

        SetLocation();
    }
    /// <summary>
    /// The owner id and reference are stored before SetLocation runs, because the icon colour
    /// depends on the owner.
    /// </summary>
    public void SetData(PlayerController playerController)
    {

        this.clientId = (byte)playerController.GetPlayerInfo().clientId;
        this.mainPlayer = playerController;

        // Empty spaces get no health bar, so towerHealth stays null and SetHealth only stores the
        // value.
        if (towerType != TowerType.Empty)
        {
            towerHealth = Instantiate(towerHealthPrefab, GameManager.Instance.GetUIController().GetHealthUI().transform);
            towerHealth.gameObject.SetActive(false); // Hide initially
        }

        //Map
        mapIcon = Instantiate(mapIconPrefab, GameManager.Instance.GetBigMap().GetContent());
        // The icon is linked to this tower and coloured once here; Update then moves it every
        // frame.
        mapIcon.SetTower(this);

        SetLocation();
    }

    public virtual void OnTriggerEnter(Collider other)
    {
        PlayerController playerController = other?.GetComponent<PlayerController>();
        if (playerController != null) 
        {

            // Only local-side players count; remote copies never enter the list or touch the
            // indicator.
            if(playerController.GetPlayerType() == PlayerType.OtherPlayer)
            {
                return;
            }

            // Without this check, a re-entry or a second collider on the same player would add a
            // duplicate entry.
            if (!players.Contains(playerController))
            {
                players.Add(playerController);
            }

            if(mainPlayer != null)
            {
                if(playerController.GetPlayerType() == PlayerType.OurPlayer)
                {
                    // A local player of another team stops here after being listed; at an empty
                    // space they still get the indicator.
                    if(playerController.GetPlayerTeam() != mainPlayer.GetPlayerTeam())
                    {
                        if (towerType != TowerType.Empty) return;
                    }
                }
            }

            // Any open menu is closed and the indicator is moved to this tower's spot, so walking
            // between towers never leaves the previous tower's prompt or menu showing.
            AndroidInputSystem.Instance.InteractKeyIndicator.Deactivate();

            if (towerMenu != null)
            {
                Destroy(towerMenu.gameObject);
            }

            AndroidInputSystem.Instance.InteractKeyIndicator.SetPlaceLocation(indicatorLocation);
           
        }
    }

    public virtual void OnTriggerExit(Collider other)
    {
       
        PlayerController playerController = other?.GetComponent<PlayerController>();
        if (playerController != null)
        {
            if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
            {
                return;
            }

            // The indicator and menu are cleared on exit whether or not the player was in the
            // list.
            if (players.Contains(playerController)) 
            {
                players.Remove(playerController);
            }

            AndroidInputSystem.Instance.InteractKeyIndicator.Deactivate();

            if (towerMenu != null)
            {
                Destroy(towerMenu.gameObject);
            }
          
        }
    }

    public void Update()
    {

        // F or the touch button opens the menu only for the local main player standing in the
        // trigger, and not for one of another team than the owner's unless this is an empty space
        // (players also holds such players, as turret targets); IsDown is cleared so one press
        // opens one menu.
        if(Input.GetKeyDown(KeyCode.F) || AndroidInputSystem.Instance.InteractKeyIndicator.IsDown)
        {

            if (players.Count > 0)
            {
                foreach (PlayerController player in players)
                {
                    if(player.GetPlayerInfo().clientId.Equals(Player.Data.Client) && player.GetPlayerType() == PlayerType.OurPlayer
                        && (mainPlayer == null || player.GetPlayerTeam() == mainPlayer.GetPlayerTeam() || towerType == TowerType.Empty))
                    {
                        ShowMenu(player);
                        AndroidInputSystem.Instance.InteractKeyIndicator.IsDown = false;
                        break;
                    }
                }
            }
        }
        

        if (cam == null)
        {
            cam = Camera.main;
        }


        // Expects SetData to have created mapIcon, because the icon is moved every frame.
        LocationUpdate();
    }

    /// <summary>
    /// The owner only gets a menu when rebuild is set; everyone else always gets the buy menu. A menu
    /// already open is closed first, so pressing interact again cannot stack menus.
    /// </summary>
    public virtual void ShowMenu(PlayerController playerController)
    {
        if (towerMenu != null)
        {
            Destroy(towerMenu.gameObject);
        }

        if(mainPlayer != null)
        {
            if(mainPlayer == playerController)
            {
                // Only this path passes the rebuild flag to the menu; the path below uses the
                // two-argument SetData.
                if (rebuild)
                {
                    towerMenu = Instantiate(towerMenuPrefab, GameManager.Instance.GetUIController().transform);
                    towerMenu.SetData(clientId, playerController, rebuild);
                }

                return;
            }
        }

        towerMenu = Instantiate(towerMenuPrefab, GameManager.Instance.GetUIController().transform);
        towerMenu.SetData(clientId, playerController);
        
    }

    /// <summary>
    /// Destroys the icon, indicator, menu and health bar, and takes this tower off the owner's
    /// list. The destroy effect is spawned as its own object at the tower's position, so it
    /// outlives the tower. GameManager forgets the tower before the GameObject is destroyed.
    /// </summary>
    public void Remove()
    {
        if (mapIcon != null)
        {
            Destroy(mapIcon.gameObject);
        }

        AndroidInputSystem.Instance.InteractKeyIndicator.Deactivate();

        if (towerMenu != null)
        {
            Destroy(towerMenu.gameObject);
        }

        if(mainPlayer != null)
        {
            mainPlayer.RemovePlayerTower(this);
        }

        if (towerHealth != null)
        {
            Destroy(towerHealth.gameObject);
        }

        if(destroyVfxPrefab != null)
        {
            Instantiate(destroyVfxPrefab, transform.position, Quaternion.identity);
        }

        GameManager.Instance.RemoveTowers(this);

        Destroy(gameObject);
    }

    public virtual void SetLocation()
    {

        // A tower without an owner takes the team colour.
        if (mainPlayer != null && mainPlayer.GetPlayerType() == PlayerType.OurPlayer) 
        {
            mapIcon.GetComponent<UnityEngine.UI.Image>().color = myPlayerColor;
            return;
        }

        // Both team branches give the same teamColor, so a tower with a remote owner or no owner
        // gets it on either team.
        if (playerTeam == Team.TeamA)
        {
            mapIcon.GetComponent<UnityEngine.UI.Image>().color = teamColor;
            return;
        }

        mapIcon.GetComponent<UnityEngine.UI.Image>().color = teamColor;
    }
    public void LocationUpdate()
    {
        // Maps the world position onto the big map and turns the icon by the negated yaw. A
        // positive world yaw turns clockwise seen from above, while a positive UI z-rotation turns
        // counter-clockwise. So a tower at yaw 90 gets an icon rotation of -90.
        mapIcon.GetRect().anchoredPosition = GameManager.Instance.GetBigMap().WorldToMapPosition(transform.position);
        float playerYRotation = this.transform.eulerAngles.y;
        mapIcon.GetRect().localRotation = Quaternion.Euler(0f, 0f, -playerYRotation);
    }
    public void SetClientId(byte clientId)
    {
        this.clientId = clientId;

    }
    public byte GetClientId()
    {
        return clientId;
    }
    public void Damage()
    {
        if (damageCoroutine != null)
        {
            // Stopping the earlier flash keeps it from restoring the default colour partway
            // through the new one.
            StopCoroutine(damageCoroutine);
        }
        damageCoroutine = StartCoroutine(DamageCoroutine());
    }

    public IEnumerator DamageCoroutine()
    {
        if(meshRenderer != null)
        {
            // Uses the same material index that Start read, so the flash and the restore touch one
            // material slot.
            meshRenderer.materials[matInd].color = damageColor;
        }
        yield return new WaitForSeconds(damageWaitTime);
        if(meshRenderer != null)
        {
            meshRenderer.materials[matInd].color = defaultColor;
        }
    }
    public void SetHealth(float health)
    {
        // Negative health clamps to 0, so -15 is stored and shown as 0. The bar treats 100 as
        // full, so a health of 50 fills half of it.
        if(health < 0)
        {
            health = 0;
        }

        this.health = health;

        if(towerHealth != null)
        {
            towerHealth.SetHealth(health);
        }
        
    }

    public float GetHealth()
    {
        return health;
    }
    public void SetPlayerController(PlayerController player)
    {
        mainPlayer = player;
    }
    public PlayerController GetPlayerController()
    {
        return mainPlayer;
    }
    public void SetRebuild(bool rebuild)
    {
        this.rebuild = rebuild;
    }
    public bool GetRebuild()
    {
        return rebuild;
    }
    public Team GetTeam()
    {
        return this.playerTeam;
    }
    public TowerType GetTowerType()
    {
        return this.towerType;
    }
}
