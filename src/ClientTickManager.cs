using UnityEngine;

/// <summary>
/// The client's tick keeper; ClientBehaviour creates one when the scene has none.
/// </summary>
public class ClientTickManager : MonoBehaviour
{
    public static ClientTickManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }
}
