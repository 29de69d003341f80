/*
 * Turns this object's rotation from startRot to endRot over a window of game ticks. Initialize
 * turns a start tick and a length in minutes into start and end ticks. FixedUpdate then reads
 * PingController.Instance.CurrentTick and places the rotation by how far the current tick is
 * through that window. Nothing rotates until Initialize has run.
 */
using UnityEngine;

public class GameTimeController : MonoBehaviour
{
    [Header("Day and Night Settings")]
    [Tooltip("Position from which the sun starts (Day)")]
    [SerializeField] private Vector3 startRot = new Vector3(50, -30, 0);
    [Tooltip("Position where the sun ends (Night)")]
    [SerializeField] private Vector3 endRot = new Vector3(-50, -30, 0);

    [Header("Runtime Info - Only use for Debugging")]
    [SerializeField] private long startTick = -1;
    [SerializeField] private long endTick = -1;
    [SerializeField] private bool isInitialized = false;

    public void Initialize(long gameStartTick, float durationMinutes)
    {
        // A local rate of 50 ticks per second: a 10 minute duration gives 10 * 60 * 50 = 30000
        // ticks.
        long TicksPerSecond = 50;
        long durationTicks = (long)(durationMinutes * 60f * TicksPerSecond);

        this.startTick = gameStartTick;
        this.endTick = gameStartTick + durationTicks;
        this.isInitialized = true;

        Debug.Log($"[Server Sun] Initialized. Duration: {durationMinutes}m. StartTick: {startTick} EndTick: {endTick}");
    }

    private void FixedUpdate()
    {
        if (!isInitialized)
            return;

        if (PingController.Instance == null)
            return;

        long currentTick = PingController.Instance.CurrentTick;
        long totalDuration = endTick - startTick;

        if (totalDuration <= 0)
            return;

        // Before the start tick the fraction is negative and after the end tick it is above 1, so
        // the clamp holds the rotation at startRot or endRot.
        float t = (float)(currentTick - startTick) / (float)totalDuration;
        t = Mathf.Clamp01(t);

        // Each Euler angle is blended on its own; with the defaults only X moves, so at t = 0.5 it
        // is 0.
        float rotX = Mathf.Lerp(startRot.x, endRot.x, t);
        float rotY = Mathf.Lerp(startRot.y, endRot.y, t);
        float rotZ = Mathf.Lerp(startRot.z, endRot.z, t);

        transform.rotation = Quaternion.Euler(rotX, rotY, rotZ);
    }
}
