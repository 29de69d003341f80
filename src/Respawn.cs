using TMPro;
using UnityEngine;

/// <summary>
/// Respawn panel: counts the time left until respawn down in the game's ticks and shows it in
/// seconds.
/// </summary>
public class Respawn : MonoBehaviour
{
    [SerializeField] private TMP_Text timerText;

    private long respawnTick;

    /// <summary>
    /// duration is in ticks, PingController.TicksPerSecond a second.
    /// </summary>
    public void SetTimeDuration(long duration)
    {
        respawnTick = PingController.Instance.CurrentTick + duration;
        State(true);
    }

    public void State(bool state)
    {
        gameObject.SetActive(state);
    }

    private void Update()
    {
        long ticksLeft = System.Math.Max(0, respawnTick - PingController.Instance.CurrentTick);
        // Whole seconds rounded up, so the panel shows 00:01 until the last tick.
        timerText.text = CustomTime.FormatTime((int)((ticksLeft + PingController.TicksPerSecond - 1) / PingController.TicksPerSecond));
    }
}
