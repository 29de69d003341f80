/*
 * Builds a player's two ability slots from inspector data and drives them from input and from
 * network messages. Initialize must run before the first Update, because Update uses the player
 * controller, animator and slot list that Initialize stores. Each frame the local player's Q and E
 * keys, or the on-screen Android buttons, become down, hold and up actions. Each action moves the
 * animator from the weapon layer to the ability layer, sends a message through GameManager, and
 * calls the matching method on that slot's ability. The handlers that take message objects apply
 * the same actions to the ability and animator without sending anything. The remaining handlers
 * mark purchases and pass ability-specific effects to the slot named in the message.
 */
using System.Collections.Generic;
using Assets.Scripts.ClientNetcode;
using UnityEngine;

public class AbilityManager : MonoBehaviour, IAbilityManager
{
    /// <summary>
    /// Inspector-set data for the two slots. Initialize reads index 0 for the primary and index 1
    /// for the secondary, so the list needs at least two entries or Initialize throws.
    /// </summary>
    [SerializeField] private List<AbilityData> abilityDatas = new List<AbilityData>();
    /// <summary>
    /// Slot list built by Initialize, with index 0 as the primary and index 1 as the secondary. A
    /// slot is null when its data entry is null, and the input and replay handlers check for that
    /// before using it.
    /// </summary>
    [SerializeField] private List<Ability> abilities = new List<Ability>();
    
    public GameObject Bow;
    public Transform FirePoint;
    public GameObject Arrow;
    public GameObject ArrowHitEffect;
    
    private PlayerController playerController;
    private Animator animator;
    
    // Primary Ability
    [SerializeField] private bool primaryAbilityDown;
    /// <summary>
    /// Together with the down flag above, these are rewritten at the start of every
    /// PrimaryAbilityHandle call, for other players too, so they always show the latest input.
    /// </summary>
    [SerializeField] private bool primaryAbilityHold;
    [SerializeField] private bool primaryAbilityUp;
    
    // Secondry Ability
    [SerializeField] private bool secondryAbilityDown;
    /// <summary>
    /// Rewritten by SecondryAbilityHandle every frame in the same way as the primary flags.
    /// </summary>
    [SerializeField] private bool secondryAbilityHold;
    [SerializeField] private bool secondryAbilityUp;
    
    // Action
    [SerializeField] private bool isCanAttack;
    
    /// <summary>
    /// Clears any earlier slots so that a second call rebuilds exactly two entries instead of
    /// appending more. It must run before the first Update, which dereferences the player
    /// controller and animator stored here.
    /// </summary>
    public void Initialize(PlayerController player, Animator animator)
    {
        playerController = player;
        this.animator = animator;
        
        if (abilities.Count > 0)
        {
            abilities.Clear();
        }
        
        // A null data entry still adds a null slot instead of being skipped, so the secondary
        // always stays at index 1.
        abilities.Add(CreateAbilityFromData(abilityDatas[0], playerController, 0));
        abilities.Add(CreateAbilityFromData(abilityDatas[1], playerController, 1));
    }

    /// <summary>
    /// Picks the ability class from a lower-cased substring of abilityId. For example, "ArrowRain"
    /// becomes "arrowrain", fails the "invis" and "chakram" tests, and yields an ArrowRainAbility.
    /// </summary>
    private Ability CreateAbilityFromData(AbilityData d, PlayerController owner, int ind)
    {
        if (d == null) return null;

        var id = (d.abilityId ?? "").ToLower();
        // The tests run in a fixed order, so an id that contains both "invis" and "arrow" stops
        // here.
        if (id.Contains("invis"))
        {
            return new InvisibilityAbility(d, owner, ind);
        }

        if (id.Contains("chakram"))
        {
            return new ChakramChainAbility(d, owner, ind);
        }

        if (id.Contains("arrow"))
        {
            return new ArrowRainAbility(d, owner, ind);
        }
        
        // Any unmatched id gets the invisibility ability, including a null id, which was turned
        // into an empty string above.
        return new InvisibilityAbility(d, owner, ind);
    }
    
    /// <summary>
    /// Primary runs before secondary, and both write the same animator parameters. When both slots
    /// are purchased, the secondary leaves the primary's values while only the primary key is in
    /// use; with both keys in use the secondary values are the ones left set.
    /// </summary>
    private void Update()
    {
        PrimaryAbilityHandle();
        SecondryAbilityHandle();
    }
    
    /// <summary>
    /// Reads the primary input first. Then, for a player other than OtherPlayer whose primary slot
    /// exists and is purchased, it acts on each flag that is set and finally mirrors all three
    /// flags onto the animator. More than one flag can be set in the same frame: on the keyboard,
    /// GetKeyDown and GetKey are both true on the press frame, so the down and hold steps both run
    /// and two messages are sent.
    /// </summary>
    private void PrimaryAbilityHandle()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            primaryAbilityDown = AndroidInputSystem.Instance.PrimaryAbility.IsDown;
            primaryAbilityHold = AndroidInputSystem.Instance.PrimaryAbility.IsHold;
            primaryAbilityUp = AndroidInputSystem.Instance.PrimaryAbility.IsUp;
        }
        else
        {
            primaryAbilityDown = Input.GetKeyDown(KeyCode.Q);
            primaryAbilityHold = Input.GetKey(KeyCode.Q);
            primaryAbilityUp = Input.GetKeyUp(KeyCode.Q);
        }

        // Input is read before this return, so the flags still change for other players. Nothing
        // reaches their ability or animator from here, so values that the message handlers below
        // set for them are not overwritten each frame.
        if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
        {
            return;
        }
        
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[0] == null)
        {
            return;
        }
        
        // An unpurchased slot skips both the actions and the animator writes at the end.
        if (!abilities[0].isPurchased)
        {
            return;
        }

        // The OurPlayer test limits messages and ability calls to the local player. A player type
        // that is neither OurPlayer nor OtherPlayer passes the earlier return and still gets the
        // animator writes at the end, but sends no messages.
        if (primaryAbilityDown && playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            // GetLayerIndex returns -1 for an unknown layer name, so the weight change is skipped
            // instead of being applied to an invalid index.
            int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
            if (weaponLayerIndex >= 0)
            {
                animator.SetLayerWeight(weaponLayerIndex, 0f);
            }
                
            int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
            if (abilityLayerIndex >= 0)
            {
                animator.SetLayerWeight(abilityLayerIndex, 1f);
            }
            
            // The message goes out before the local ability call, and it carries this player's
            // client id cast to a byte.
            GameManager.Instance.PrimaryAbilityDownSent(new RpcActionPrimaryAbilityDown()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId
            });
            
            abilities[0].PrimaryAbilityDown();
        }

        // Hold repeats the layer switch and sends a message on every frame the input stays held,
        // not just once.
        if (primaryAbilityHold && playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
            if (weaponLayerIndex >= 0)
            {
                animator.SetLayerWeight(weaponLayerIndex, 0f);
            }
                
            int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
            if (abilityLayerIndex >= 0)
            {
                animator.SetLayerWeight(abilityLayerIndex, 1f);
            }
            
            GameManager.Instance.PrimaryAbilityHoldSent(new RpcActionPrimaryAbilityHold()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId
            });
            
            abilities[0].PrimaryAbilityHold();
        }

        // The release frame follows the same steps, with its own message and ability call.
        if (primaryAbilityUp && playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
            if (weaponLayerIndex >= 0)
            {
                animator.SetLayerWeight(weaponLayerIndex, 0f);
            }
                
            int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
            if (abilityLayerIndex >= 0)
            {
                animator.SetLayerWeight(abilityLayerIndex, 1f);
            }
            
            GameManager.Instance.PrimaryAbilityUpSent(new RpcActionPrimaryAbilityUp()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId
            });

            abilities[0].PrimaryAbilityUp();
        }
        
        // Runs on every frame while the slot is purchased, even with no input, so the three bools
        // fall back to false on frames without a press. The integer is the slot's ability type
        // enum value.
        animator.SetInteger("Ability Type", (int)abilities[0].data.abilityType);
        animator.SetBool("Ability Down", primaryAbilityDown);
        animator.SetBool("Ability Hold", primaryAbilityHold);
        animator.SetBool("Ability Up", primaryAbilityUp);
    }

    /// <summary>
    /// Same flow as the primary handler, but for the E key or the secondary on-screen button and
    /// slot 1. Its final animator write is skipped when only the primary is in use.
    /// </summary>
    private void SecondryAbilityHandle()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            secondryAbilityDown = AndroidInputSystem.Instance.SecondryAbility.IsDown;
            secondryAbilityHold = AndroidInputSystem.Instance.SecondryAbility.IsHold;
            secondryAbilityUp = AndroidInputSystem.Instance.SecondryAbility.IsUp;
        }
        else
        {
            secondryAbilityDown = Input.GetKeyDown(KeyCode.E);
            secondryAbilityHold = Input.GetKey(KeyCode.E);
            secondryAbilityUp = Input.GetKeyUp(KeyCode.E);
        }

        if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
        {
            return;
        }
        
        // Only checks that the list is non-empty before indexing slot 1, which relies on
        // Initialize always adding two entries.
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[1] == null)
        {
            return;
        }
        
        if (!abilities[1].isPurchased)
        {
            return;
        }

        if (secondryAbilityDown && playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
            if (weaponLayerIndex >= 0)
            {
                animator.SetLayerWeight(weaponLayerIndex, 0f);
            }
                
            int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
            if (abilityLayerIndex >= 0)
            {
                animator.SetLayerWeight(abilityLayerIndex, 1f);
            }
            
            GameManager.Instance.SecondryAbilityDownSent(new RpcActionSecondryAbilityDown()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId
            });
            
            abilities[1].SecondryAbilityDown();
        }

        if (secondryAbilityHold && playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
            if (weaponLayerIndex >= 0)
            {
                animator.SetLayerWeight(weaponLayerIndex, 0f);
            }
                
            int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
            if (abilityLayerIndex >= 0)
            {
                animator.SetLayerWeight(abilityLayerIndex, 1f);
            }
            
            GameManager.Instance.SecondryAbilityHoldSent(new RpcActionSecondryAbilityHold()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId
            });
            
            abilities[1].SecondryAbilityHold();
        }
        
        if (secondryAbilityUp && playerController.GetPlayerType() == PlayerType.OurPlayer)
        {
            int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
            if (weaponLayerIndex >= 0)
            {
                animator.SetLayerWeight(weaponLayerIndex, 0f);
            }
                
            int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
            if (abilityLayerIndex >= 0)
            {
                animator.SetLayerWeight(abilityLayerIndex, 1f);
            }
            
            GameManager.Instance.SecondryAbilityUpSent(new RpcActionSecondryAbilityUp()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId
            });

            abilities[1].SecondryAbilityUp();
        }
        
        // This overwrites the values written by the primary handler earlier in the same Update,
        // unless only the purchased primary is in use.
        if (abilities[0] != null && abilities[0].isPurchased && (primaryAbilityDown || primaryAbilityHold || primaryAbilityUp)
            && !secondryAbilityDown && !secondryAbilityHold && !secondryAbilityUp)
        {
            return;
        }

        // Reached when the secondary has input or when neither slot has input. On idle frames,
        // therefore, the secondary's ability type and three false bools are what the animator
        // keeps.
        animator.SetInteger("Ability Type", (int)abilities[1].data.abilityType);
        animator.SetBool("Ability Down", secondryAbilityDown);
        animator.SetBool("Ability Hold", secondryAbilityHold);
        animator.SetBool("Ability Up", secondryAbilityUp);
    }

    /// <summary>
    /// Applies a received primary-down action. It calls the ability first, then switches layers and
    /// sets the bools so that only Down is true. Unlike the input path, it checks neither purchase
    /// nor player type.
    /// </summary>
    public void PrimaryAbilityDown(RpcActionPrimaryAbilityDown rpcAction)
    {
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[0] == null)
        {
            return;
        }
        
        abilities[0].PrimaryAbilityDown();
        
        int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
        if (weaponLayerIndex >= 0)
        {
            animator.SetLayerWeight(weaponLayerIndex, 0f);
        }
            
        int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
        if (abilityLayerIndex >= 0)
        {
            animator.SetLayerWeight(abilityLayerIndex, 1f);
        }
        
        animator.SetInteger("Ability Type", (int)abilities[0].data.abilityType);
        animator.SetBool("Ability Down", true);
        animator.SetBool("Ability Hold", false);
        animator.SetBool("Ability Up", false);
    }

    /// <summary>
    /// Same steps as the down handler, with only Hold left true.
    /// </summary>
    public void PrimaryAbilityHold(RpcActionPrimaryAbilityHold rpcAction)
    {
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[0] == null)
        {
            return;
        }
        
        abilities[0].PrimaryAbilityHold();
        
        int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
        if (weaponLayerIndex >= 0)
        {
            animator.SetLayerWeight(weaponLayerIndex, 0f);
        }
            
        int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
        if (abilityLayerIndex >= 0)
        {
            animator.SetLayerWeight(abilityLayerIndex, 1f);
        }
        
        animator.SetInteger("Ability Type", (int)abilities[0].data.abilityType);
        animator.SetBool("Ability Down", false);
        animator.SetBool("Ability Hold", true);
        animator.SetBool("Ability Up", false);
    }

    /// <summary>
    /// Same steps as the down handler, with only Up left true.
    /// </summary>
    public void PrimaryAbilityUp(RpcActionPrimaryAbilityUp rpcAction)
    {
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[0] == null)
        {
            return;
        }
        
        abilities[0].PrimaryAbilityUp();
        
        int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
        if (weaponLayerIndex >= 0)
        {
            animator.SetLayerWeight(weaponLayerIndex, 0f);
        }
            
        int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
        if (abilityLayerIndex >= 0)
        {
            animator.SetLayerWeight(abilityLayerIndex, 1f);
        }
        
        animator.SetInteger("Ability Type", (int)abilities[0].data.abilityType);
        animator.SetBool("Ability Down", false);
        animator.SetBool("Ability Hold", false);
        animator.SetBool("Ability Up", true);
    }

    /// <summary>
    /// Secondary counterpart of the primary down handler, working on slot 1.
    /// </summary>
    public void SecondryAbilityDown(RpcActionSecondryAbilityDown rpcAction)
    {
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[1] == null)
        {
            return;
        }
        
        abilities[1].SecondryAbilityDown();
        
        int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
        if (weaponLayerIndex >= 0)
        {
            animator.SetLayerWeight(weaponLayerIndex, 0f);
        }
            
        int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
        if (abilityLayerIndex >= 0)
        {
            animator.SetLayerWeight(abilityLayerIndex, 1f);
        }
        
        animator.SetInteger("Ability Type", (int)abilities[1].data.abilityType);
        animator.SetBool("Ability Down", true);
        animator.SetBool("Ability Hold", false);
        animator.SetBool("Ability Up", false);
    }
    
    /// <summary>
    /// Secondary hold, working on slot 1, with only Hold left true.
    /// </summary>
    public void SecondryAbilityHold(RpcActionSecondryAbilityHold rpcAction)
    {
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[1] == null)
        {
            return;
        }
        
        abilities[1].SecondryAbilityHold();
        
        int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
        if (weaponLayerIndex >= 0)
        {
            animator.SetLayerWeight(weaponLayerIndex, 0f);
        }
            
        int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
        if (abilityLayerIndex >= 0)
        {
            animator.SetLayerWeight(abilityLayerIndex, 1f);
        }
        
        animator.SetInteger("Ability Type", (int)abilities[1].data.abilityType);
        animator.SetBool("Ability Down", false);
        animator.SetBool("Ability Hold", true);
        animator.SetBool("Ability Up", false);
    }

    /// <summary>
    /// Secondary release, working on slot 1, with only Up left true.
    /// </summary>
    public void SecondryAbilityUp(RpcActionSecondryAbilityUp rpcAction)
    {
        if (abilities.Count <= 0)
        {
            return;
        }
        
        if (abilities[1] == null)
        {
            return;
        }
        
        abilities[1].SecondryAbilityUp();
        
        int weaponLayerIndex = animator.GetLayerIndex("Weapon Layer");
        if (weaponLayerIndex >= 0)
        {
            animator.SetLayerWeight(weaponLayerIndex, 0f);
        }
            
        int abilityLayerIndex = animator.GetLayerIndex("Ability Layer");
        if (abilityLayerIndex >= 0)
        {
            animator.SetLayerWeight(abilityLayerIndex, 1f);
        }
        
        animator.SetInteger("Ability Type", (int)abilities[1].data.abilityType);
        animator.SetBool("Ability Down", false);
        animator.SetBool("Ability Hold", false);
        animator.SetBool("Ability Up", true);
    }

    /// <summary>
    /// The message's ability value is used directly as the slot index, so that slot must exist and
    /// be non-null. A repeated purchase of an owned slot does nothing, and the shop menu is
    /// refreshed only when the message's client id equals Player.Data.Client.
    /// </summary>
    public void AbilityPurchaseHandle(RpcActionAbilityPurchase rpcAction)
    {
        if (!abilities[(int)rpcAction.ability].isPurchased)
        {
            abilities[(int)rpcAction.ability].isPurchased = true;

            if (rpcAction.clientId == Player.Data.Client)
            {
                GameManager.Instance.GetUIController().ShopMenu(playerController);
            }
        }
    }

    /// <summary>
    /// The as cast gives null when the indexed slot holds a different ability type, so such a
    /// message is ignored.
    /// </summary>
    public void InvisibleAbility(RpcActionInvisibleAbility rpcAction)
    {
        var invisibilityAbility = abilities[(int)rpcAction.ability] as InvisibilityAbility;
        if (invisibilityAbility != null)
        {
            invisibilityAbility.Execute();
        }
    }

    public void ChainChakramAbility(RpcActionChainChakramAbility rpcAction)
    {
        var chakramChainAbility = abilities[(int)rpcAction.ability] as ChakramChainAbility;
        if (chakramChainAbility != null)
        {
            chakramChainAbility.Execute(rpcAction);
        }
    }
    
    /// <summary>
    /// Hands the list of client ids already hit to the live projectile. If no projectile exists
    /// when the message arrives, the list is dropped.
    /// </summary>
    public void ChainChakramNextTarget(RpcActionChainChakramNextTarget rpcAction)
    {
        var chakramChainAbility = abilities[(int)rpcAction.ability] as ChakramChainAbility;
        if (chakramChainAbility != null)
        {
            if (chakramChainAbility.GetChakramProjectile() != null)
            {
                chakramChainAbility.GetChakramProjectile().SetAllHitTargets(rpcAction.allTargetsHitClientIds);
            }
        }
    }
    
    /// <summary>
    /// Passes the whole message to Fire, but only when the slot holds an ArrowRainAbility.
    /// </summary>
    public void ArrowRainAbility(RpcActionArrowRainAbility rpcAction)
    {
        var arrowRainAbility = abilities[(int)rpcAction.ability] as ArrowRainAbility;
        if (arrowRainAbility != null)
        {
            arrowRainAbility.Fire(rpcAction);
        }
    }

    /// <summary>
    /// Returns the internal list itself, so callers share it, and any change they make alters the
    /// slots used here.
    /// </summary>
    public List<Ability> GetAbilities()
    {
        return abilities;
    }
}
