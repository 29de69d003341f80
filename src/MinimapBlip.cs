/*
 * Registers its GameObject as a minimap blip with a sprite, a color and a size flag, and
 * unregisters it when the object is destroyed. Registration waits 0.1 s after Start. An object of
 * PlayerController type OurPlayer gets a large white blip. Other players are green if they share
 * the current player's team and red if not. Objects without a PlayerController, or with no current
 * player known, keep defaultColor.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinimapBlip : MonoBehaviour
{
    [SerializeField] private Sprite iconSprite;
    [SerializeField] private Color defaultColor = Color.white;

    [Tooltip("If true, this is a building/loot and won't be overwritten by PlayerController checks.")]
    [SerializeField] private bool isStaticBuilding = false;

    void Start()
    {
        // Small delay to ensure PlayerController has initialized type and team
        Invoke(nameof(InitBlip), 0.1f);
    }

    private void InitBlip()
    {
        // If the manager is missing at this moment, the blip is never registered, because nothing
        // retries.
        if (MinimapManager.Instance == null) return;

        Color finalColor = defaultColor;
        bool isLarge = false;

        PlayerController pc = GetComponent<PlayerController>();

        if (pc != null)
        {
            if (pc.GetPlayerType() == PlayerType.OurPlayer)
            {
                // Own Player (White, Large arrow)
                finalColor = Color.white; 
                isLarge = true;
            }
            else
            {
                // Compare teams
                PlayerController localPlayer = GameManager.Instance.GetCurrentPlayer();
                // With no current player, team cannot be compared and the blip keeps defaultColor.
                if (localPlayer != null)
                {
                    if (pc.GetPlayerTeam() == localPlayer.GetPlayerTeam())
                    {
                        finalColor = Color.green; // Friendly
                    }
                    else
                    {
                        finalColor = Color.red; // Enemy
                    }
                }
            }
        }
        else if (isStaticBuilding)
        {
            // It's a static building like Loot or Player Base Flag
            finalColor = defaultColor;
        }

        MinimapManager.Instance.RegisterBlip(gameObject, iconSprite, finalColor, isLarge);
    }

    private void OnDestroy()
    {
        // The manager may already be null when this object is destroyed, so the call is guarded.
        if (MinimapManager.Instance != null)
        {
            MinimapManager.Instance.UnregisterBlip(gameObject);
        }
    }
}
