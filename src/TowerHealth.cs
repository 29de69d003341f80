/*
 * Shows a tower's health on a fill image with 100 as full, so a health of 75 fills three quarters.
 */
using UnityEngine;
using UnityEngine.UI;

public class TowerHealth : MonoBehaviour
{
    [SerializeField] private Image healthBar;

    public void SetHealth(float health)
    {
        healthBar.fillAmount = health / 100;
    }
}
