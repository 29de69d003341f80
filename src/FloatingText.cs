using TMPro;
using UnityEngine;

/// <summary>
/// A short-lived text popup (status effect names, landmine hits) that removes its object after
/// lifeTime seconds.
/// </summary>
public class FloatingText : MonoBehaviour
{
    [SerializeField] private TMP_Text text;
    [SerializeField] private float lifeTime = 1f;

    public void Initialize(string text)
    {
        this.text.text = text;
        Destroy(gameObject, lifeTime);
    }
}
