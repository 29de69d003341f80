/*
 * Map marker for one player. SetData binds the player and the BigMap and picks a color: myPlayer
 * for the local player, otherwise teamA or teamB. CustomUpdate has no per-frame hook here, so it
 * must be called from outside, after SetData. It places the icon with WorldToMapPosition and turns
 * it to match the player's heading.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapIcon : MonoBehaviour
{
    public PlayerController target;
    public RectTransform icon;
    public BigMap bigMap;

    [SerializeField] Color myPlayer;
    [SerializeField] Color teamA;
    [SerializeField] Color teamB;

    public void CustomUpdate()
    {
        // Convert world to map
        icon.anchoredPosition = bigMap.WorldToMapPosition(target.transform.position);

        // Rotate the icon to match player's facing direction
        float playerY = target.transform.eulerAngles.y;
        // Positive world yaw turns clockwise seen from above, while a positive UI Z rotation turns
        // counterclockwise. So a yaw of 90 becomes -90 and points the icon right.
        icon.localRotation = Quaternion.Euler(0, 0, -playerY);
    }

    public void SetData(PlayerController target, BigMap bigMap)
    {
        this.target = target;
        this.bigMap = bigMap;

        if(target.GetPlayerType() == PlayerType.OurPlayer)
        {
            this.GetComponent<Image>().color = myPlayer;
        }
        else
        {
            // Any team other than TeamA gets the teamB color.
            if (target.GetPlayerTeam() == Team.TeamA)
            {
                this.GetComponent<Image>().color = teamA;
            }
            else
            {
                this.GetComponent<Image>().color = teamB;
            }
        }
    }
}
