/*
 * Row that shows a reward's value and the time left on it. SetData stores the reward and fills
 * both texts. SetTimeRemaining refreshes only the timer from the stored reward, so SetData must
 * run first.
 */
using UnityEngine;
using TMPro;

public class InventoryReward : MonoBehaviour
{
    [SerializeField] TMP_Text rewardText;
    [SerializeField] TMP_Text timerText;

    [SerializeField] Reward reward;

    public void SetData(Reward reward)
    {
        this.reward = reward;
        rewardText.text = $"+{reward.rewardValue} {reward.rewardType}";

        long currentTick = PingController.Instance.CurrentTick;     
        long ticksPerSecond = PingController.TicksPerSecond;

        // rewardDurationTick is treated as an end tick: 2000 minus a current tick of 1000 at 50
        // ticks per second leaves 20 s. A past end is clamped to 0.
        float remainingSeconds = (reward.rewardDurationTick - currentTick) / ticksPerSecond;
        remainingSeconds = Mathf.Max(0, remainingSeconds);

        timerText.text = $"{CustomTime.FormatTime((int)remainingSeconds)}";
    }

    public void SetTimeRemaining()
    {
        long currentTick = PingController.Instance.CurrentTick;
        long ticksPerSecond = PingController.TicksPerSecond;

        float remainingSeconds = (reward.rewardDurationTick - currentTick) / ticksPerSecond;
        remainingSeconds = Mathf.Max(0, remainingSeconds);

        timerText.text = CustomTime.FormatTime((int)remainingSeconds);
    }

    public Reward GetReward()
    {
        return reward;
    }
}
