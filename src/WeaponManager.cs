/*
 * Handles a player's weapon slots and shield. Each frame, for any controller whose type is not
 * OtherPlayer, it reads number keys, the scroll wheel, attack buttons (or Android input) and Tab,
 * and turns them into RpcAction messages passed to GameManager. The public handlers that take
 * those RpcAction types apply them to the selected slot, the shield and the Animator parameters.
 * Weapon changes run through WeaponSwitch_Server, then WeaponSwitch and EquipWeapon, which start
 * SwitchWeaponRoutine; isSwitching and switchCoroutine are shared so Update pauses input during a
 * switch and a newer switch can cancel an older one. Initialize must run before Update, because it
 * wires every slot and the shield to the player and animator and picks the starting index.
 */
using Assets.Scripts.ClientNetcode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.EventSystems;
using UnityEngine.Playables;

public class WeaponManager : MonoBehaviour, IWeaponManager
{
    [SerializeField] private Animator animator;
    [SerializeField] private PlayerController playerController;
    /// <summary>
    /// Index into weaponSlots of the selected weapon; -1 means none, and both attack pollers do
    /// nothing while it is -1.
    /// </summary>
    [SerializeField] private int currentIndex = -1;
    [SerializeField] List<WeaponSlot> weaponSlots = new List<WeaponSlot>();
    [SerializeField] private WeaponSlot shield;

    /// <summary>
    /// The six attack flags hold the input polled this frame, and each attack poller copies them
    /// into the matching Animator bools at its end.
    /// </summary>
    [SerializeField] bool lightAttackDown;
    [SerializeField] bool lightAttackHold;
    [SerializeField] bool lightAttackUp;
    [SerializeField] bool heavyAttackDown;
    [SerializeField] bool heavyAttackHold;
    [SerializeField] bool heavyAttackUp;
    /// <summary>
    /// Gates all input in Update; it is set only through CanAttack, and while false the six attack
    /// Animator bools are cleared every frame.
    /// </summary>
    [SerializeField] bool isCanAttack;
    [SerializeField] bool isShieldEquipped;

    /// <summary>
    /// Key i selects slot i, so Alpha1..Alpha5 map to indices 0..4; keys past the slot count send
    /// nothing.
    /// </summary>
    private readonly KeyCode[] _weaponKeys = { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5 };

    /// <summary>
    /// True while SwitchWeaponRoutine runs; Update returns early, so no input is read during a
    /// switch.
    /// </summary>
    private bool isSwitching = false;
    /// <summary>
    /// Handle to the running switch routine so EquipWeapon can stop it when a newer switch arrives.
    /// </summary>
    private Coroutine switchCoroutine;

    [SerializeField] private GameObject floatingTextPrefab;
    /// <summary>
    /// Text spawned at a landmine's position when DestroyLandMineHandle removes it.
    /// </summary>
    [SerializeField] private string landmineFloatingText = "BOOM";

    /// <summary>
    /// Sets up every slot and the shield, then picks the starting weapon. It equips each slot whose
    /// first component is flagged startEquipped; if several are flagged, all are activated but
    /// currentIndex ends on the last of them. If none is flagged it falls back to slot 0.
    /// </summary>
    public void Initialize(PlayerController player, Animator animator)
    {
        playerController = player;
        this.animator = animator;

        foreach (var slot in weaponSlots)
        {
            slot.Initialize(player, animator);
        }

        shield.Initialize(player, animator);

        currentIndex = -1;
        bool equippedAny = false;

        // Slots whose component list is null or empty are neither activated nor deactivated here.
        for (int i = 0; i < weaponSlots.Count; i++)
        {
            var comps = weaponSlots[i].GetWeaponComponents();
            if (comps != null && comps.Count > 0)
            {
                if (comps[0].startEquipped == true)
                {
                    currentIndex = i;
                    equippedAny = true;

                    comps[0].OnEquip();
                    weaponSlots[i].SetActive(true, playerController);
                }
                else
                {
                    weaponSlots[i].SetActive(false, playerController);
                }
            }
        }

        // Fallback example: three slots with no startEquipped flag end with currentIndex 0 and
        // slot 0 active.
        if (!equippedAny && weaponSlots.Count > 0)
        {
            currentIndex = 0;

            var comps = weaponSlots[0].GetWeaponComponents();
            if (comps != null && comps.Count > 0) comps[0].OnEquip();
            weaponSlots[0].SetActive(true, playerController);
        }
    }

    void Update()
    {
        // While a switch runs the Animator bools are left as ResetAnimatorParams set them.
        if (isSwitching)
        {
            return;
        }

        // Clearing all six bools each frame stops an attack from staying active while attacks are
        // disabled.
        if (!isCanAttack)
        {
            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);

            return;
        }

        WeaponSwitchHandle();
        WeaponLightAttackHandle();
        WeaponHeavyAttackHandle();
        ShieldHandle();
    }

    private void WeaponSwitchHandle()
    {
        // A pointer over a UI element blocks both number-key and scroll switching for that frame.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
        {
            return;
        }

        // The first pressed number key ends the method, so the scroll wheel is ignored that frame
        // even if the key maps past the slot count.
        for (int i = 0; i < _weaponKeys.Length; i++)
        {
            if (Input.GetKeyDown(_weaponKeys[i]))
            {
                if (i < weaponSlots.Count)
                {
                    WeaponSwitch_Server(i);
                }
                return;
            }
        }

        // A positive scroll selects the next slot, a negative one the previous slot, and zero does
        // neither.
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (scroll > 0f)
        {
            EquipNext();
        }

        if (scroll < 0f)
        {
            EquipPrev();
        }
    }

    /// <summary>
    /// Reads light-attack input and, for each active phase, forces the Weapon Layer weight to 1 and
    /// the Ability Layer weight to 0 (GetLayerIndex returns -1 for a missing layer, which is
    /// skipped). It then sends the matching RpcAction with the clientId narrowed to a byte.
    /// </summary>
    private void WeaponLightAttackHandle()
    {
        if (currentIndex == -1)
        {
            return;
        }

        if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
        {
            return;
        }

        // Android reads AndroidInputSystem's LightAttack state; other platforms read the "Light
        // Attack" input-manager button.
        if (Application.platform == RuntimePlatform.Android)
        {
            lightAttackDown = AndroidInputSystem.Instance.LightAttack.IsDown;
            lightAttackHold = AndroidInputSystem.Instance.LightAttack.IsHold;
            lightAttackUp = AndroidInputSystem.Instance.LightAttack.IsUp;
        }
        else
        {
            lightAttackDown = Input.GetButtonDown("Light Attack");
            lightAttackHold = Input.GetButton("Light Attack");
            lightAttackUp = Input.GetButtonUp("Light Attack");
        }

        // On the press frame both GetButtonDown and GetButton are true, so the Down and Hold
        // messages both go out in that frame.
        if (lightAttackDown)
        {
            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                animator.SetLayerWeight(wIdx, 1f);
            }

            int aIdx = animator.GetLayerIndex("Ability Layer");
            if (aIdx >= 0)
            {
                animator.SetLayerWeight(aIdx, 0f);
            }

            RpcActionLightAttackDown rpcAction = new RpcActionLightAttackDown()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };
            GameManager.Instance.LightAttackDownSent(rpcAction);
        }

        if (lightAttackHold)
        {
            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                animator.SetLayerWeight(wIdx, 1f);
            }

            int aIdx = animator.GetLayerIndex("Ability Layer");
            if (aIdx >= 0)
            {
                animator.SetLayerWeight(aIdx, 0f);
            }

            RpcActionLightAttackHold rpcAction = new RpcActionLightAttackHold()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };

            GameManager.Instance.LightAttackHoldSent(rpcAction);
        }

        if (lightAttackUp)
        {
            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                animator.SetLayerWeight(wIdx, 1f);
            }

            int aIdx = animator.GetLayerIndex("Ability Layer");
            if (aIdx >= 0)
            {
                animator.SetLayerWeight(aIdx, 0f);
            }

            RpcActionLightAttackUp rpcAction = new RpcActionLightAttackUp()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };
            GameManager.Instance.LightAttackUpSent(rpcAction);
        }

        // These bools mirror raw input every frame, so they drop back to false on frames with no
        // input.
        animator.SetBool("Light Attack Down", lightAttackDown);
        animator.SetBool("Light Attack Hold", lightAttackHold);
        animator.SetBool("Light Attack Up", lightAttackUp);
    }

    /// <summary>
    /// Same flow as the light-attack poller, using the "Heavy Attack" button, the HeavyAttack
    /// Android state and the heavy RpcAction types.
    /// </summary>
    private void WeaponHeavyAttackHandle()
    {
        if (currentIndex == -1)
        {
            return;
        }

        if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
        {
            return;
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            heavyAttackDown = AndroidInputSystem.Instance.HeavyAttack.IsDown;
            heavyAttackHold = AndroidInputSystem.Instance.HeavyAttack.IsHold;
            heavyAttackUp = AndroidInputSystem.Instance.HeavyAttack.IsUp;
        }
        else
        {
            heavyAttackDown = Input.GetButtonDown("Heavy Attack");
            heavyAttackHold = Input.GetButton("Heavy Attack");
            heavyAttackUp = Input.GetButtonUp("Heavy Attack");
        }

        if (heavyAttackDown)
        {
            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                animator.SetLayerWeight(wIdx, 1f);
            }

            int aIdx = animator.GetLayerIndex("Ability Layer");
            if (aIdx >= 0)
            {
                animator.SetLayerWeight(aIdx, 0f);
            }

            RpcActionHeavyAttackDown rpcAction = new RpcActionHeavyAttackDown()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };
            GameManager.Instance.HeavyAttackDownSent(rpcAction);
        }

        if (heavyAttackHold)
        {
            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                animator.SetLayerWeight(wIdx, 1f);
            }

            int aIdx = animator.GetLayerIndex("Ability Layer");
            if (aIdx >= 0)
            {
                animator.SetLayerWeight(aIdx, 0f);
            }

            RpcActionHeavyAttackHold rpcAction = new RpcActionHeavyAttackHold()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };

            GameManager.Instance.HeavyAttackHoldSent(rpcAction);
        }

        if (heavyAttackUp)
        {
            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                animator.SetLayerWeight(wIdx, 1f);
            }

            int aIdx = animator.GetLayerIndex("Ability Layer");
            if (aIdx >= 0)
            {
                animator.SetLayerWeight(aIdx, 0f);
            }

            RpcActionHeavyAttackUp rpcAction = new RpcActionHeavyAttackUp()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };
            GameManager.Instance.HeavyAttackUpSent(rpcAction);
        }

        animator.SetBool("Heavy Attack Down", heavyAttackDown);
        animator.SetBool("Heavy Attack Hold", heavyAttackHold);
        animator.SetBool("Heavy Attack Up", heavyAttackUp);
    }

    /// <summary>
    /// Tab press sends ShieldUp and Tab release sends ShieldDown. This path has no Android branch
    /// and does not require a selected weapon.
    /// </summary>
    private void ShieldHandle()
    {
        if (playerController.GetPlayerType() == PlayerType.OtherPlayer)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            RpcActionShieldUp rpcAction = new RpcActionShieldUp()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };

            GameManager.Instance.ShieldUpSent(rpcAction);
        }

        if (Input.GetKeyUp(KeyCode.Tab))
        {
            RpcActionShieldDown rpcAction = new RpcActionShieldDown()
            {
                clientId = (byte)playerController.GetPlayerInfo().clientId,
            };

            GameManager.Instance.ShieldDownSent(rpcAction);
        }
    }

    /// <summary>
    /// Entry point for a weapon-switch action; the index is passed straight to EquipWeapon.
    /// </summary>
    public void WeaponSwitch(int currentWeapon)
    {
        EquipWeapon(currentWeapon);
    }

    /// <summary>
    /// Applies a light-attack press to the slot at currentIndex, so currentIndex must be a valid
    /// index here; -1 makes the list indexer throw. It sets exactly one of the three light bools
    /// true so the Animator sees a single phase.
    /// </summary>
    public void WeaponLightAttackDown(RpcActionLightAttackDown rpcAction)
    {
        weaponSlots[currentIndex].LightAttackDown();
        
        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx >= 0)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int aIdx = animator.GetLayerIndex("Ability Layer");
        if (aIdx >= 0)
        {
            animator.SetLayerWeight(aIdx, 0f);
        }

        animator.SetBool("Light Attack Down", true);
        animator.SetBool("Light Attack Hold", false);
        animator.SetBool("Light Attack Up", false);
    }

    /// <summary>
    /// Hold phase: the same layer weights as the press, with only the Hold bool true.
    /// </summary>
    public void WeaponLightAttackHold(RpcActionLightAttackHold rpcAction)
    {
        weaponSlots[currentIndex].LightAttackHold();
       
        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx >= 0)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int aIdx = animator.GetLayerIndex("Ability Layer");
        if (aIdx >= 0)
        {
            animator.SetLayerWeight(aIdx, 0f);
        }

        animator.SetBool("Light Attack Down", false);
        animator.SetBool("Light Attack Hold", true);
        animator.SetBool("Light Attack Up", false);
    }

    /// <summary>
    /// Release phase: the same layer weights, with only the Up bool true.
    /// </summary>
    public void WeaponLightAttackUp(RpcActionLightAttackUp rpcAction)
    {
        weaponSlots[currentIndex].LightAttackUp();
       
        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx >= 0)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int aIdx = animator.GetLayerIndex("Ability Layer");
        if (aIdx >= 0)
        {
            animator.SetLayerWeight(aIdx, 0f);
        }

        animator.SetBool("Light Attack Down", false);
        animator.SetBool("Light Attack Hold", false);
        animator.SetBool("Light Attack Up", true);
    }

    /// <summary>
    /// Heavy-attack press on the selected slot; it has the same index precondition and single-phase
    /// bool pattern as the light version.
    /// </summary>
    public void WeaponHeavyAttackDown(RpcActionHeavyAttackDown rpcAction)
    {
        weaponSlots[currentIndex].HeavyAttackDown();
        
        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx >= 0)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int aIdx = animator.GetLayerIndex("Ability Layer");
        if (aIdx >= 0)
        {
            animator.SetLayerWeight(aIdx, 0f);
        }

        animator.SetBool("Heavy Attack Down", true);
        animator.SetBool("Heavy Attack Hold", false);
        animator.SetBool("Heavy Attack Up", false);
    }

    /// <summary>
    /// Heavy-attack hold on the selected slot, with only the heavy Hold bool true.
    /// </summary>
    public void WeaponHeavyAttackHold(RpcActionHeavyAttackHold rpcAction)
    {
        weaponSlots[currentIndex].HeavyAttackHold();
        
        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx >= 0)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int aIdx = animator.GetLayerIndex("Ability Layer");
        if (aIdx >= 0)
        {
            animator.SetLayerWeight(aIdx, 0f);
        }

        animator.SetBool("Heavy Attack Down", false);
        animator.SetBool("Heavy Attack Hold", true);
        animator.SetBool("Heavy Attack Up", false);
    }

    /// <summary>
    /// Heavy-attack release on the selected slot, with only the heavy Up bool true.
    /// </summary>
    public void WeaponHeavyAttackUp(RpcActionHeavyAttackUp rpcAction)
    {
        weaponSlots[currentIndex].HeavyAttackUp();
        
        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx >= 0)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int aIdx = animator.GetLayerIndex("Ability Layer");
        if (aIdx >= 0)
        {
            animator.SetLayerWeight(aIdx, 0f);
        }

        animator.SetBool("Heavy Attack Down", false);
        animator.SetBool("Heavy Attack Hold", false);
        animator.SetBool("Heavy Attack Up", true);
    }

    /// <summary>
    /// Raises the shield by marking it equipped and active, and snaps the "Shield" layer weight to
    /// 1 when it is below 0.99.
    /// </summary>
    public void ShieldUp(RpcActionShieldUp rpcAction)
    {
        isShieldEquipped = true;
        shield.Equiped();
        shield.SetActive(true, playerController);

        int sIdx = animator.GetLayerIndex("Shield");
        // The 0.99 threshold skips the write when the layer is already effectively at full weight.
        if (animator.GetLayerWeight(sIdx) < 0.99f)
        {
            animator.SetLayerWeight(sIdx, 1f);
        }

        animator.SetBool("ShieldUp", isShieldEquipped);
    }

    /// <summary>
    /// Lowers the shield, reversing ShieldUp, and drops the "Shield" layer weight to 0 when it is
    /// above 0.
    /// </summary>
    public void ShieldDown(RpcActionShieldDown rpcAction)
    {
        isShieldEquipped = false;
        shield.UpEquiped();
        shield.SetActive(false, playerController);

        int sIdx = animator.GetLayerIndex("Shield");
        if (animator.GetLayerWeight(sIdx) > 0f)
        {
            animator.SetLayerWeight(sIdx, 0f);
        }

        animator.SetBool("ShieldUp", isShieldEquipped);
    }

    /// <summary>
    /// Builds the switch request from this player's clientId and the slot index, both narrowed to
    /// bytes, and hands it to GameManager instead of equipping locally.
    /// </summary>
    public void WeaponSwitch_Server(int ind)
    {
        RpcActionWeaponSwitch rpcAction = new RpcActionWeaponSwitch()
        {
            clientId = (byte)playerController.GetPlayerInfo().clientId,
            currentWeapon = (byte)ind,
        };

        GameManager.Instance.WeaponSwitchSent(rpcAction);
        Debug.Log("WeaponSwitchSent: " + ind);
    }

    /// <summary>
    /// Marks the bought item as purchased. A Shield purchase updates the shield; then the slot
    /// lookup by weaponType runs for every purchase type. The shop menu is reopened only when the
    /// action's clientId equals Player.Data.Client, and an already-purchased item changes nothing.
    /// </summary>
    public void WeaponPurchaseHandle(RpcActionWeaponPurchase rpcAction)
    {
        if (rpcAction.weaponType == WeaponType.Shield)
        {
            if (!shield.IsPurchased())
            {
                shield.Purchased();

                if (rpcAction.clientId == Player.Data.Client)
                {
                    GameManager.Instance.GetUIController().ShopMenu(playerController);
                }
            }
        }

        // Find returns the first slot with a matching weaponType, or null when none matches.
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            if (!slot.IsPurchased())
            {
                slot.Purchased();

                if (rpcAction.clientId == Player.Data.Client)
                {
                    GameManager.Instance.GetUIController().ShopMenu(playerController);
                }
            }
        }
    }

    /// <summary>
    /// Waits one frame, then clears all six attack bools if a slot of the action's weapon type
    /// exists; it makes no weapon call.
    /// </summary>
    public IEnumerator DaggerHandle(RpcActionDagger rpcAction)
    {
        yield return null;
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);
        }
    }

    /// <summary>
    /// Same one-frame wait and bool clearing as DaggerHandle, keyed on the dual-dagger action's
    /// weapon type.
    /// </summary>
    public IEnumerator DualDaggerHandle(RpcActionDualDaggers rpcAction)
    {
        yield return null;
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);
        }
    }

    /// <summary>
    /// After one frame, calls Attack with the combo step only when the matching slot holds exactly
    /// one component and that component is a SwordWeapon. The attack bools are cleared whenever the
    /// slot is found.
    /// </summary>
    public IEnumerator SwordHandle(RpcActionSword rpcAction)
    {
        yield return null;
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            if (slot.GetWeaponComponents().Count == 1)
            {
                if (slot.GetWeaponComponents()[0] is SwordWeapon ws)
                {
                    ws.Attack(rpcAction.comboStep);
                }
            }

            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);
        }
    }

    /// <summary>
    /// Like SwordHandle, but fires a lone CrossbowWeapon with the whole action.
    /// </summary>
    public IEnumerator CrossbowHandle(RpcActionCrossbow rpcAction)
    {
        yield return null;
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            if (slot.GetWeaponComponents().Count == 1)
            {
                if (slot.GetWeaponComponents()[0] is CrossbowWeapon ws)
                {
                    ws.Fire(rpcAction);
                }
            }

            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);
        }
    }

    /// <summary>
    /// Like SwordHandle, but fires a lone ChakramWeapon with the whole action.
    /// </summary>
    public IEnumerator ChakramHandle(RpcActionChakram rpcAction)
    {
        yield return null;
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            if (slot.GetWeaponComponents().Count == 1)
            {
                if (slot.GetWeaponComponents()[0] is ChakramWeapon ws)
                {
                    ws.Fire(rpcAction);
                }
            }

            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);
        }
    }

    /// <summary>
    /// Like SwordHandle, but places a mine through a lone LandmineWeapon.
    /// </summary>
    public IEnumerator PlaceLandMineHandle(RpcActionPlaceLandmine rpcAction)
    {
        yield return null;
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            if (slot.GetWeaponComponents().Count == 1)
            {
                if (slot.GetWeaponComponents()[0] is LandmineWeapon ws)
                {
                    ws.PlaceLandMine(rpcAction);
                }
            }

            animator.SetBool("Light Attack Down", false);
            animator.SetBool("Light Attack Hold", false);
            animator.SetBool("Light Attack Up", false);
            animator.SetBool("Heavy Attack Down", false);
            animator.SetBool("Heavy Attack Hold", false);
            animator.SetBool("Heavy Attack Up", false);
        }
    }

    /// <summary>
    /// Runs immediately rather than as a coroutine. It looks up the mine by landMineClientId for
    /// its position, shows the floating text there, and only then removes the mine.
    /// </summary>
    public void DestroyLandMineHandle(RpcActionDestroyLandmine rpcAction)
    {
        WeaponSlot slot = weaponSlots.Find(x => x.weaponType.Equals(rpcAction.weaponType));
        if (slot != null)
        {
            if (slot.GetWeaponComponents().Count == 1)
            {
                if (slot.GetWeaponComponents()[0] is LandmineWeapon ws)
                {
                    Vector3 spawn = ws.GetMinePosition(rpcAction.landMineClientId);
                    ShowFloatingText(landmineFloatingText, spawn);
                    ws.RemoveLandMine(rpcAction.landMineClientId);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing without a prefab. The prefab must carry a FloatingText component, since
    /// GetComponent's result is used without a check.
    /// </summary>
    private void ShowFloatingText(string text, Vector3 spawnPosition)
    {
        if (floatingTextPrefab == null)
        {
            return;
        }

        GameObject obj = GameObject.Instantiate(floatingTextPrefab, spawnPosition, Quaternion.identity);
        FloatingText floatingText = obj.GetComponent<FloatingText>();
        floatingText.Initialize(text);
    }

    /// <summary>
    /// Wraps forward through the slots. With 3 slots, currentIndex 2 gives (2+1)%3 = 0, and
    /// currentIndex -1 gives 0.
    /// </summary>
    public void EquipNext()
    {
        if (weaponSlots.Count == 0)
        {
            return;
        }

        int next = (currentIndex + 1) % weaponSlots.Count;
        WeaponSwitch_Server(next);
    }

    /// <summary>
    /// Adding the count keeps the modulo non-negative. With 3 slots, currentIndex 0 gives (0-1+3)%3
    /// = 2, and currentIndex -1 gives (-1-1+3)%3 = 1.
    /// </summary>
    public void EquipPrev()
    {
        if (weaponSlots.Count == 0)
        {
            return;
        }

        int prev = (currentIndex - 1 + weaponSlots.Count) % weaponSlots.Count;
        WeaponSwitch_Server(prev);
    }

    /// <summary>
    /// Clears all six attack bools; it is safe to call before an Animator is assigned.
    /// </summary>
    private void ResetAnimatorParams()
    {
        if (animator == null)
        {
            return;
        }

        animator.SetBool("Light Attack Down", false);
        animator.SetBool("Light Attack Hold", false);
        animator.SetBool("Light Attack Up", false);
        animator.SetBool("Heavy Attack Down", false);
        animator.SetBool("Heavy Attack Hold", false);
        animator.SetBool("Heavy Attack Up", false);
    }

    /// <summary>
    /// Selects a slot. Re-selecting the current one with no switch running does nothing. A dead
    /// player swaps at once without animation or waits; otherwise SwitchWeaponRoutine runs.
    /// </summary>
    public void EquipWeapon(int index)
    {
        if (currentIndex == index && !isSwitching)
        {
            return;
        }

        // Cancels a switch in progress. The routine sets currentIndex midway, so the slot hidden
        // here is whichever one it last selected. The Unequip trigger is reset so it cannot fire
        // after the cancel.
        if (switchCoroutine != null)
        {
            StopCoroutine(switchCoroutine);
            if (currentIndex >= 0 && currentIndex < weaponSlots.Count)
            {
                WeaponSlot oldSlot = weaponSlots[currentIndex];
                oldSlot.SetActive(false, playerController);
                oldSlot.UpEquiped();

                if (animator != null)
                {
                    animator.ResetTrigger("Unequip");
                }
            }
            isSwitching = false;
        }

        // The index is not range-checked on this path, so an out-of-range value makes the list
        // indexer throw.
        if (playerController.IsDead())
        {
            if (currentIndex != -1 && currentIndex < weaponSlots.Count)
            {
                weaponSlots[currentIndex].SetActive(false, playerController);
                weaponSlots[currentIndex].UpEquiped();
            }

            currentIndex = index;
            WeaponSlot newSlot = weaponSlots[currentIndex];
            var comps = newSlot.GetWeaponComponents();

            newSlot.SetActive(true, playerController);
            newSlot.Equiped();

            if (comps != null && comps.Count > 0)
            {
                comps[0].OnEquip();
            }

            // Refreshes the inventory UI only when both GameManager and its UI controller exist.
            if (GameManager.Instance != null && GameManager.Instance.GetUIController() != null)
            {
                GameManager.Instance.GetUIController().GetInventory().SetWeapons();
            }

            return;
        }

        switchCoroutine = StartCoroutine(SwitchWeaponRoutine(index));
    }

    /// <summary>
    /// Runs the animated swap. It sets isSwitching, plays Unequip and waits the old first
    /// component's unequipDuration, hides the old slot, then shows the new one, plays Equip and
    /// waits its equipDuration. Finally it sets the Animator's weapon parameters and clears the
    /// switch state.
    /// </summary>
    private IEnumerator SwitchWeaponRoutine(int newIndex)
    {
        isSwitching = true;

        ResetAnimatorParams();

        // The old slot is hidden only after the wait, so it stays visible during the unequip time.
        // A non-positive duration skips the wait.
        if (currentIndex != -1 && currentIndex < weaponSlots.Count)
        {
            WeaponSlot oldSlot = weaponSlots[currentIndex];
            var oldComps = oldSlot.GetWeaponComponents();
            if (oldComps != null && oldComps.Count > 0)
            {
                if (animator != null)
                {
                    animator.SetTrigger("Unequip");
                }

                float unequipDuration = oldComps[0].unequipDuration;
                if (unequipDuration > 0f)
                {
                    yield return new WaitForSeconds(unequipDuration);
                }
            }

            oldSlot.SetActive(false, playerController);
            oldSlot.UpEquiped();
        }

        // Example: unequip 0.5s and equip 0.3s keep isSwitching true for about 0.8s, and
        // currentIndex changes after the first 0.5s.
        currentIndex = newIndex;
        WeaponSlot newSlot = weaponSlots[currentIndex];
        var newComps = newSlot.GetWeaponComponents();

        newSlot.SetActive(true, playerController);
        newSlot.Equiped();

        if (newComps != null && newComps.Count > 0)
        {
            newComps[0].OnEquip();

            if (animator != null)
            {
                animator.SetTrigger("Equip");
            }

            float equipDuration = newComps[0].equipDuration;
            if (equipDuration > 0f)
            {
                yield return new WaitForSeconds(equipDuration);
            }
        }

        // Bools are cleared again so input held during the switch does not fire on the new weapon.
        ResetAnimatorParams();
        if (animator != null)
        {
            // Weapon Type receives the slot's weaponType cast to int. The Weapon Layer weight is 0
            // for a slot with no components and 1 otherwise.
            animator.SetInteger("Weapon Type", (int)newSlot.weaponType);

            int wIdx = animator.GetLayerIndex("Weapon Layer");
            if (wIdx >= 0)
            {
                if (newComps == null || newComps.Count == 0)
                {
                    animator.SetLayerWeight(wIdx, 0f);
                }
                else
                {
                    animator.SetLayerWeight(wIdx, 1f);
                }
            }
        }

        // The flags are cleared before the UI refresh, which uses GameManager without a null
        // check.
        isSwitching = false;
        switchCoroutine = null;
        GameManager.Instance.GetUIController().GetInventory().SetWeapons();
    }

    /// <summary>
    /// Forwards the damage bonus percentage to each weapon slot; the shield is not included.
    /// </summary>
    public void DamageReward(float damagePercent)
    {
        foreach (var weapon in weaponSlots)
        {
            weapon.DamageReward(damagePercent);
        }
    }

    /// <summary>
    /// Forwards the bonus expiry to each weapon slot; the shield is not included.
    /// </summary>
    public void DamageRewardExpired()
    {
        foreach (var weapon in weaponSlots)
        {
            weapon.DamageRewardExpired();
        }
    }

    /// <summary>
    /// Returns the field itself, so callers' changes to the list affect this manager.
    /// </summary>
    public List<WeaponSlot> GetWeaponSlot()
    {
        return weaponSlots;
    }

    /// <summary>
    /// Matches slots to inventory items by name, using the first match, and copies attack and
    /// purchase cost. The shield takes only its cost. A null inventory is ignored and unmatched
    /// slots keep their values.
    /// </summary>
    public void ApplyInventoryStats(List<RpcInventoryItem> inventory)
    {
        if (inventory == null)
        {
            return;
        }

        foreach (var slot in weaponSlots)
        {
            var item = inventory.Find(x => x.name == slot.weaponName);
            if (item != null)
            {
                slot.SetDamage(item.attack);
                slot.SetCost(item.purchaseCost);
            }
        }

        var shieldItem = inventory.Find(x => x.name == shield.WeaponName());
        if (shieldItem != null)
        {
            shield.SetCost(shieldItem.purchaseCost);
        }
    }

    public WeaponSlot Shield()
    {
        return shield;
    }

    /// <summary>
    /// The only setter of isCanAttack, which gates all input reading in Update.
    /// </summary>
    public void CanAttack(bool state)
    {
        this.isCanAttack = state;
    }

    /// <summary>
    /// Clears the trigger one frame later, giving the Animator that frame to consume it.
    /// </summary>
    private IEnumerator ResetTriggerNextFrame(string trigger)
    {
        yield return null;
        animator.ResetTrigger(trigger);
    }

    /// <summary>
    /// Without a Weapon Layer it falls back to a trigger of the same name. Otherwise it ensures
    /// full layer weight and cross-fades to the state by hash over a 0.12 normalized transition,
    /// starting the target at time offset 0.
    /// </summary>
    private void PlayWeaponLayerState(string stateName)
    {
        if (animator == null)
        {
            return;
        }

        int wIdx = animator.GetLayerIndex("Weapon Layer");
        if (wIdx < 0)
        {
            animator.SetTrigger(stateName);
            return;
        }

        if (animator.GetLayerWeight(wIdx) < 0.99f)
        {
            animator.SetLayerWeight(wIdx, 1f);
        }

        int stateHash = Animator.StringToHash(stateName);
        animator.CrossFade(stateHash, 0.12f, wIdx, 0f);
    }
}
