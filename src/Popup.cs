using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with a yes and a no button. Either button runs its action and closes the popup.
/// </summary>
public class Popup : MonoBehaviour
{
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text message;
    [SerializeField] private TMP_Text yesText;
    [SerializeField] private TMP_Text noText;
    [SerializeField] private Button yesButton;
    [SerializeField] private Button noButton;

    /// <summary>
    /// With singleButton only the yes button is shown. onNo may be null.
    /// </summary>
    public void ShowPopup(string title, string message, string yesText, string noText, bool singleButton, Action onYes, Action onNo)
    {
        this.title.text = title;
        this.message.text = message;
        this.yesText.text = yesText;
        this.noText.text = noText;
        noButton.gameObject.SetActive(!singleButton);

        yesButton.onClick.AddListener(() =>
        {
            onYes();
            Destroy(gameObject);
        });
        noButton.onClick.AddListener(() =>
        {
            onNo?.Invoke();
            Destroy(gameObject);
        });
    }
}
