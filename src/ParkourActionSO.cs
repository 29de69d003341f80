/*
 * Asset holding one parkour action's settings: its action type, a height range, whether to face
 * the obstacle, and target-matching options (body part, start and target times, position offset).
 * It holds no logic.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Parkour System/Parkour Action")]
public class ParkourActionSO : ScriptableObject
{
    [Header("Action Config")]
    [SerializeField] public ParkourActionType actionType;
    [SerializeField] public float minHeight;
    [SerializeField] public float maxHeight;

    [Space]
    [SerializeField] public bool rotateToObstacle;

    [Header("Target Matching")]
    [SerializeField] public bool enableTargetMatching = true;
    [SerializeField] public AvatarTarget matchBodyPart;
    [SerializeField] public float matchStartTime;
    [SerializeField] public float matchTargetTime;
    [SerializeField] public Vector3 matchPositionOffset;
}
