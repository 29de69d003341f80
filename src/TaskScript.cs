/*
 * Manages a panel of task rows. AddTask creates a row under taskContent, fills it and records it
 * in taskItems. State shows or hides the panel and unlocks or locks the cursor to match.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaskScript : MonoBehaviour
{
    [SerializeField] private TaskItem taskItemPrefab;
    [SerializeField] private Transform taskContent;
    [SerializeField] private List<TaskItem> taskItems = new List<TaskItem>();

    public void AddTask(string discription, string reward)
    {
        TaskItem taskItem = Instantiate(taskItemPrefab, taskContent);
        taskItem.SetData(discription, reward);
        taskItems.Add(taskItem);
    }

    public void RemoveTask()
    {
    }

    public void State(bool state)
    {
        gameObject.SetActive(state);
        if (state)
        {
            Cursor.lockState = CursorLockMode.None;        // Unlock and make the cursor visible
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;        // Lock the cursor
        }
    }

    /// <summary>
    /// Reports the panel's own active flag, not whether it is active in the hierarchy.
    /// </summary>
    public bool State()
    {
        return gameObject.activeSelf;
    }
}
