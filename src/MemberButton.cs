/*
 * Shows one lobby member's name and user id, and shows the leader marker only when that member is
 * the leader.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using APIResponses;

public class MemberButton : MonoBehaviour
{
    [SerializeField] private TMP_Text playerName;
    [SerializeField] private TMP_Text playerId;
    [SerializeField] private GameObject leader;
    [SerializeField] private Member member; // assigned when spawned

    public void Init(Member member)
    {
        this.member = member;
        playerName.text = member.name;
        playerId.text = member.userId;
        leader.SetActive(member.isLeader);
    }
}
