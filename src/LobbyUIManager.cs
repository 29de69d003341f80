/*
 * Rebuilds the lobby member list. Each call destroys the container's current children and adds one
 * button per member, initialised from that member's data.
 */
using System.Collections.Generic;
using APIResponses;
using UnityEngine;

public class LobbyUIManager : MonoBehaviour
{
    [SerializeField] private Transform membersContainer;
    [SerializeField] private GameObject memberButtonPrefab;

    public void PopulateMembers(List<Member> members)
    {
        // Clear existing
        foreach (Transform child in membersContainer)
            Destroy(child.gameObject);

        // Add new
        foreach (var member in members)
        {
            GameObject btn = Instantiate(memberButtonPrefab, membersContainer);
            var script = btn.GetComponent<MemberButton>();
            script.Init(member);
        }
    }
}
