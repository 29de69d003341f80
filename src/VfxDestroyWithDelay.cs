using UnityEngine;

/// <summary>
/// A spawned effect (player death, tower destruction) that destroys its object after delay seconds.
/// </summary>
public class VfxDestroyWithDelay : MonoBehaviour
{
    [SerializeField] private float delay = 2f;

    private void Start()
    {
        Destroy(gameObject, delay);
    }
}
