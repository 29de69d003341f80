/*
 * Shows a message in a text field and removes its object ten seconds after SetData.
 */
using TMPro;
using UnityEngine;

public class Notification : MonoBehaviour
{
    [SerializeField] TMP_Text message;

    public void SetData(string msg)
    {
        message.text = msg;
        Destroy(gameObject, 10f);
    }
}
