/*
 * A tower's health and map presence, driven by a player. SetPlayerController creates the health
 * bar and the map icon. Every health change updates the bar and sends the new value through
 * ClientBehaviour as a tower-health RPC keyed by the tower's client id. Each frame the map icon
 * follows the tower, and the bar tracks the tower's on-screen position.
 */
using Assets.Scripts.ClientNetcode;
using UnityEngine;
using UnityEngine.UI;

public class TowerController : MonoBehaviour
{
   
    [SerializeField] private byte towerClientId;
    [SerializeField] private Team towerTeam;
    [SerializeField] private PlayerController playerController;

    [SerializeField] private TowerHealth towerHealthPrefab;
    [SerializeField] private TowerHealth towerHealth;
    [SerializeField] private Transform healthLoc;
    [SerializeField] private float health;

    [SerializeField] private RectTransform mapIconPrefab;
    [SerializeField] private RectTransform mapIcon;
    [SerializeField] private Color myPlayerColor;
    [SerializeField] private Color teamColor;

    private Camera cam;

    void Start()
    {
        cam = Camera.main;
    }
    /// <summary>
    /// Must run before Damage, Heal or SetHealth, which use the health bar created here. The
    /// controller has to be set before SetLocation reads it.
    /// </summary>
    public void SetPlayerController(PlayerController controller)
    {
        this.playerController = controller;

        towerHealth = Instantiate(towerHealthPrefab, GameManager.Instance.GetUIController().transform);

        //Map
        mapIcon = Instantiate(mapIconPrefab, GameManager.Instance.GetBigMap().GetContent());
        SetLocation();
    }

    public void SetClientId(byte clientId)
    {
        this.towerClientId = clientId;
    }
    public byte GetClientId()
    {
        return towerClientId;
    }
    /// <summary>
    /// Health is not clamped: a tower at 20 that takes 30 damage goes to -10, and that value is
    /// both shown and sent.
    /// </summary>
    public void Damage(float damage)
    {
        this.health -= damage;

        towerHealth.SetHealth(this.health);
        OnTowerHealth(this.health);
    }
    /// <summary>
    /// Healing has no upper cap either, so 90 healed by 20 becomes 110.
    /// </summary>
    public void Heal(float heal)
    {
        this.health += heal;

        towerHealth.SetHealth(this.health);
        OnTowerHealth(this.health);
    }
    public void SetHealth(float health ,bool send = false)
    {
        this.health = health;
        towerHealth.SetHealth(this.health);
        OnTowerHealth(this.health);
    }
    public float GetHealth()
    {
        return health;
    }

    public Team GetTeam()
    {
       return towerTeam;
    }

    void Update()
    {
        if (mapIcon != null) LocationUpdate();

        // Until SetPlayerController has run towerHealth and mapIcon are null, so the map and bar
        // steps are skipped.
        if (healthLoc == null || cam == null || towerHealth == null) return;

        Vector3 screenPos = cam.WorldToViewportPoint(healthLoc.position);
        // Viewport x and y run from 0 to 1 across the screen and z is depth. So (0.5, 1.2, 10)
        // lies above the screen and (0.5, 0.5, -3) lies behind the camera, and both hide the bar.
        bool onScreen = screenPos.z > 0 && screenPos.x >= 0 && screenPos.x <= 1 && screenPos.y >= 0 && screenPos.y <= 1;

        towerHealth.gameObject.SetActive(onScreen);

        if (onScreen)
        {
            towerHealth.transform.position = cam.WorldToScreenPoint(healthLoc.position);
        }
    }

    public void SetLocation()
    {

        // A remote owner falls through to the team colour, whichever team the tower is on.
        if (playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            mapIcon.GetComponent<Image>().color = myPlayerColor;
            return;
        }

        if (towerTeam == Team.TeamA)
        {
            mapIcon.GetComponent<Image>().color = teamColor;
            return;
        }

        mapIcon.GetComponent<Image>().color = teamColor;

    }
    public void LocationUpdate()
    {
        mapIcon.anchoredPosition = GameManager.Instance.GetBigMap().WorldToMapPosition(transform.position);
        float playerYRotation = this.transform.eulerAngles.y;
        mapIcon.localRotation = Quaternion.Euler(0f, 0f, -playerYRotation);
    }

    private void OnTowerHealth(float health)
    {
        var rpcAction = new Assets.Scripts.ClientNetcode.RpcActionTowerHealth()
        {
            towerClient = towerClientId,
            health = health,
        };

        ClientBehaviour.Instance.Rpc(rpcAction);
    }
}
