using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the character list: shows the character's name and runs the given action when its
/// button is clicked.
/// </summary>
public class CharacterButton : MonoBehaviour
{
    [SerializeField] private TMP_Text characterName;
    [SerializeField] private Button button;

    public void SetData(CharacterDetail character, Action onClick)
    {
        characterName.text = character.name;
        button.onClick.AddListener(() => onClick());
    }
}
