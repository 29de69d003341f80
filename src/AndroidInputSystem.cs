/*
 * Gives one shared access point to the on-screen joysticks and buttons. Awake registers the
 * instance; before Awake runs, Instance searches the scene for one and caches it.
 */
using UnityEngine;

public class AndroidInputSystem : MonoBehaviour
{
    private static AndroidInputSystem instance;

    public FixedJoystick Movement;
    public DynamicJoystick Rotation;
    public AndroidSprint AndroidSprint;
    public AndroidJump Jump;
    public LightAttackButton LightAttack;
    public HeavyAttackButton HeavyAttack;
    public PrimaryAbilityButton PrimaryAbility;
    public SecondryAbilityButton SecondryAbility;
    public InteractKeyIndicator InteractKeyIndicator;
    
    public static AndroidInputSystem Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindAnyObjectByType<AndroidInputSystem>();
            }

            return instance;
        }
    }
    
    private void Awake()
    {
        instance = this;
    }
}
