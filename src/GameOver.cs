using TMPro;
using UnityEngine;

/// <summary>
/// Game over panels: one that says this player is out while the match goes on, and the final one
/// with the winning team.
/// </summary>
public class GameOver : MonoBehaviour
{
    [SerializeField] private GameObject individualPanel;
    [SerializeField] private GameObject finalPanel;
    [SerializeField] private TMP_Text winnerText;

    public void IndividualGameOver()
    {
        individualPanel.SetActive(true);
    }

    /// <summary>
    /// Takes the losing team, as the server sends it, and shows the other team as the winner.
    /// </summary>
    public void SetWinnerTeam(Team looserTeam)
    {
        Team winnerTeam = looserTeam == Team.TeamA ? Team.TeamB : Team.TeamA;
        winnerText.text = winnerTeam + " Wins";
    }

    /// <summary>
    /// The final panel replaces the individual one when this player was already out.
    /// </summary>
    public void FinalGameOver()
    {
        individualPanel.SetActive(false);
        finalPanel.SetActive(true);
    }
}
