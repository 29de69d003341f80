/*
 * Row that shows a bounty's task, its reward and how long that reward lasts, plus a countdown.
 * SetData stores the bounty and fills all three texts. SetTimeRemaining only refreshes the
 * countdown from the stored bounty, so SetData must run first.
 */
using TMPro;
using UnityEngine;

public class InventoryBounty : MonoBehaviour
{
    [SerializeField] TMP_Text bountyText;
    [SerializeField] TMP_Text rewardText;
    [SerializeField] TMP_Text timerText;

    [SerializeField] Bounty bounty;

    public void SetData(Bounty bounty)
    {
        this.bounty = bounty;
        bountyText.text = $"{bounty.bountyTaskValue}  {bounty.bountyType}";
        // The reward duration in ticks is divided by the tick rate, so the text shows seconds.
        rewardText.text = $"+{bounty.reward.rewardValue} {bounty.reward.rewardType} For {CustomTime.FormatTime((int)(bounty.reward.rewardDurationTick / PingController.TicksPerSecond))}";

        long currentTick = PingController.Instance.CurrentTick;
        long ticksPerSecond = PingController.TicksPerSecond;

        // bountyTaskDurationTick is used as an end tick. With an end of 1500, a current tick of
        // 1000 and 50 ticks per second, 10 s remain. Once the end has passed, the negative result
        // is clamped to 0.
        float remainingSeconds = (bounty.bountyTaskDurationTick - currentTick) / ticksPerSecond;
        remainingSeconds = Mathf.Max(0, remainingSeconds);

        timerText.text = $"{CustomTime.FormatTime((int)remainingSeconds)}";
    }

    public void SetTimeRemaining()
    {
        long currentTick = PingController.Instance.CurrentTick;
        long ticksPerSecond = PingController.TicksPerSecond;

        float remainingSeconds = (bounty.bountyTaskDurationTick - currentTick) / ticksPerSecond;
        remainingSeconds = Mathf.Max(0, remainingSeconds);

        timerText.text = CustomTime.FormatTime((int)remainingSeconds);
    }

    public Bounty GetBounty()
    {
        return bounty;
    }
}
