/*
 * The HUD hub. On wake it switches platform-specific objects on or off. It toggles the map,
 * inventory and task panels from keys, fades a set of intro texts and a status message, and fills
 * the health, spirit, client id and category displays, scheduling a forced canvas refresh after
 * each. DisablePanels closes every panel, the shop included, and locks the cursor. Each toggle
 * calls it before opening its own panel and freeing the cursor. Other scripts reach the map, shop,
 * inventory and reward screens through its getters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    [SerializeField] private TMP_Text[] clientIdText;
    [SerializeField] private Image[] healthBar;
    [SerializeField] private Image[] extraHealthBar;
    [SerializeField] private TMP_Text[] spiritText;
    [SerializeField] private TMP_Text[] categoryText;

    [SerializeField] List<TextMeshProUGUI> textsToFade = new List<TextMeshProUGUI>();
    [SerializeField] private float fadeStartTime = 10f;
    [SerializeField] private float fadeEndTime = 10f;

    [SerializeField] private GameObject[] androidEnable;
    [SerializeField] private GameObject[] androidDisable;

    [SerializeField] private GameObject playerUI;
    [SerializeField] private GameObject healthUI;

    [SerializeField] private BigMap bigMap;
    [SerializeField] private ShopMenu shopMenu;
    [SerializeField] private Inventory inventory;
    [SerializeField] private TaskScript taskScript;
    [SerializeField] private BountyManager bountyManager;
    [SerializeField] private RewardManager rewardManager;
    [SerializeField] private Respawn respawn;
    [SerializeField] private GameOver gameOver;

    [SerializeField] private TextMeshProUGUI statusEffectText;

    private Coroutine statusFadeCoroutine;

    private void Awake()
    {
        // The Windows player and editor enable the androidEnable set and hide androidDisable;
        // every other platform does the reverse.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            foreach (GameObject g in androidEnable)
            {
                g.SetActive(true);
            }

            foreach (GameObject g in androidDisable)
            {
                g.SetActive(false);
            }
        }
        else 
        {
            foreach (GameObject g in androidEnable)
            {
                g.SetActive(false);
            }

            foreach (GameObject g in androidDisable) 
            {
                g.SetActive(true);
            }
        }
    }

    private void Start()
    {
        // Starts with all panels closed and the cursor locked.
        DisablePanels();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            DisablePanels();
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            Map();
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            Inventory();
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            Task();
        }

        // Measured from level load, so the fade timing starts again with each loaded level.
        FadeText(Time.timeSinceLevelLoad);
    }

    private void FadeText(float time)
    {
        // With equal fade start and end times (10 by default) InverseLerp alone would stay 0, so
        // the end time is checked first and the fade is a step: alpha is 1 before 10 seconds and 0 after.
        float t = time >= fadeEndTime ? 1f : Mathf.InverseLerp(fadeStartTime, fadeEndTime, time);
        float alpha = 1f - t;

        foreach (var textUI in textsToFade)
        {
            if (textUI != null)
            {
                textUI.alpha = alpha;

                // Faded texts are switched off, and nothing here turns them back on.
                if (alpha <= 0f && textUI.gameObject.activeSelf)
                {
                    textUI.gameObject.SetActive(false);
                }
            }
        }
    }

    public void ShowStatusEffectText(string status, float time, byte clientId)
    {
        // Only the local client sees its own status; calls for other clients are ignored.
        if (Player.Data.Client == clientId)
        {
            statusEffectText.text = status + "!";
            statusEffectText.gameObject.SetActive(true);

            // A new status restarts the fade, so a second status arriving 1 s into a 3 s fade
            // still gets its full time.
            if (statusFadeCoroutine != null)
            {
                StopCoroutine(statusFadeCoroutine);
            }
            statusFadeCoroutine = StartCoroutine(FadeStatusText(time));
        }
    }

    /// <summary>
    /// The text fades from opaque to clear over the duration, then is hidden.
    /// </summary>
    private IEnumerator FadeStatusText(float duration)
    {
        float elapsed = 0f;

        // With a duration of 2, alpha is 0.5 after 1 s. A duration of 0 skips the loop and hides
        // the text at once. On the last frame t can pass 1, which Lerp clamps to 0.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            float alpha = Mathf.Lerp(1f, 0f, t);
            statusEffectText.alpha = alpha;

            yield return null;
        }
        statusEffectText.gameObject.SetActive(false);
    }

    /// <summary>
    /// If the inventory is open, every panel closes and the cursor locks. Otherwise the other
    /// panels close first, and the cursor is freed after DisablePanels has locked it, so the order
    /// matters. Task and Map follow the same pattern.
    /// </summary>
    public void Inventory()
    {
        if (inventory.State())
        {
            DisablePanels();
            return;
        }

        DisablePanels();
        Cursor.lockState = CursorLockMode.None;
        inventory.State(true);
    }

    public void Task()
    {
        if (taskScript.State())
        {
            DisablePanels();
            return;
        }

        DisablePanels();
        Cursor.lockState = CursorLockMode.None;
        taskScript.State(true);
    }

    public void Map()
    {
        if (bigMap.State())
        {
            DisablePanels();
            return;
        }

        DisablePanels();
        Cursor.lockState = CursorLockMode.None;
        bigMap.State(true);
    }

    public void SetClientIdText(string clientId)
    {
        foreach (var text in clientIdText)
        {
            text.text = clientId;
        }
        // Each setter schedules its own refresh coroutine, so several updates in one frame each
        // force a canvas update after the delay.
        StartCoroutine(RefreshUI());
    }

    public void SetHealthBar(float val)
    {
        // Values above 1 overflow into the extra bar. For 1.3, the main bars fill to val - (val -
        // 1) = 1 and the extra bars to 0.3. For 0.6, the main bars fill to 0.6 and the extra bars
        // are cleared.
        if(val - 1 > 0)
        {
            foreach (var image in extraHealthBar)
            {
                image.fillAmount = val - 1;
            }

            foreach (var image in healthBar)
            {
                image.fillAmount = val -(val - 1);
            }
        }
        else
        {
            foreach (var image in extraHealthBar)
            {
                image.fillAmount = 0;
            }

            foreach (var image in healthBar)
            {
                image.fillAmount = val;
            }
        }
        

        StartCoroutine(RefreshUI());
    }

    public void SetSpiritText(int spirit)
    {
        foreach (var text in spiritText)
        {
            text.text = spirit.ToString();
        }
        StartCoroutine(RefreshUI());
    }
    public void SetCategoryText(string cat)
    {
        foreach (var text in categoryText)
        {
            text.text = cat;
        }
        StartCoroutine(RefreshUI());
    }
    public GameObject GetPlayerUI()
    {
        return this.playerUI;
    }
    public GameObject GetHealthUI()
    {
        return this.healthUI;
    }
    public Inventory GetInventory()
    {
        return this.inventory;
    }
    public TaskScript GetTaskScript()
    {
        return this.taskScript;
    }
    /// <summary>
    /// Unlike the toggles, this neither closes other panels nor changes the cursor.
    /// </summary>
    public void ShopMenu(PlayerController playerController)
    {
        shopMenu.SetData(playerController);
    }
    public ShopMenu GetShopMenu()
    {
        return this.shopMenu;
    }
    IEnumerator RefreshUI()
    {
        // wait so layout rebuild can finish
        yield return new WaitForSeconds(0.25f);
       
        Canvas.ForceUpdateCanvases();
    }
    public BigMap GetBigMap()
    {
        return this.bigMap;
    }
    public BountyManager GetBountyManager()
    {
        return this.bountyManager;
    }
    public RewardManager GetRewardManager()
    {
        return this.rewardManager;
    }
    public Respawn GetRespawn()
    {
        return this.respawn;
    }
    public GameOver GetGameOver()
    {
        return this.gameOver;
    }
    public void DisablePanels()
    {
        bigMap.State(false);
        shopMenu.State(false);
        inventory.State(false);
        taskScript.State(false);
        // The cursor is locked last so that the opening methods can unlock it after calling this.
        Cursor.lockState = CursorLockMode.Locked;
    }
}
