/*
 * Clickable map marker tied to a Tower. OnClick checks the current player's tower type and team,
 * and only then asks GameManager to create a map order from this icon. Select and DeSelect set the
 * selected flag and show or hide the highlight object.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationIcon : MonoBehaviour
{
    [SerializeField] Tower tower;
    [SerializeField] RectTransform rectTransform;
    [SerializeField] GameObject selectedObj;

    [SerializeField] bool IsSelected;

    public void OnClick()
    {
        // Soldier Cant give Order
        if (GameManager.Instance.GetCurrentPlayer().GetTowerType() == TowerType.Soldier)
        {
            return;
        }

        // General Cant give order if the loc is Cheif or General
        if (GameManager.Instance.GetCurrentPlayer().GetTowerType() == TowerType.General)
        {
            // A General may order only towers that are neither Cheif nor General.
            if(tower.GetTowerType() == TowerType.Cheif || tower.GetTowerType() == TowerType.General)
            {
                return;
            }
        }

        // Orders go only to towers on the clicking player's team.
        if (GameManager.Instance.GetCurrentPlayer().GetPlayerTeam() != tower.GetTeam())
        {
            return;
        }

        // While selected, clicks do nothing, so an icon starts no second order until DeSelect.
        if (!IsSelected)
        {
            GameManager.Instance.CreateMapOrder(this);
        }
    }

    public void Select(Color highLightColor)
    {
        IsSelected = true;
        selectedObj.SetActive(true);
        // selectedObj must carry an Image for the color to be set.
        selectedObj.GetComponent<Image>().color = highLightColor;
    }

    public void Select()
    {
        IsSelected = true;
        selectedObj.SetActive(true);
    }

    public void DeSelect()
    {
        IsSelected = false;
        selectedObj.SetActive(false);
    }

    public RectTransform GetRect()
    {
        return rectTransform;
    }

    public void SetTower(Tower tower)
    {
        this.tower = tower;
    }

    public Tower GetTower()
    {
        return tower;
    }
}
