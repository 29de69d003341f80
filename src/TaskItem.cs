/*
 * Shows one task row, setting its description and reward texts from the given strings.
 */
using TMPro;
using UnityEngine;

public class TaskItem : MonoBehaviour
{
    [SerializeField] private TMP_Text discriptionText;
    [SerializeField] private TMP_Text rewardText;

    public void SetData(string discription, string reward)
    {
        discriptionText.text = discription;
        rewardText.text = reward;
    }
}
