/*
 * Keeps a tick counter that advances every FixedUpdate and nudges it toward the server's tick
 * using measured round-trip time, and shows the ping in the UI. A coroutine sends a latency RPC
 * stamped with local time every pingInterval seconds once Player.Data.Client is nonzero.
 * CalculatePing takes the sent time and the server tick, estimates one-way delay in fixed steps,
 * then jumps, adds a tick or skips the next increment. The tick is read and written through
 * Interlocked so other threads can read it.
 */
using TMPro;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Threading;
using Assets.Scripts.ClientNetcode;

public class PingController : MonoBehaviour
{
    private static PingController instance;
    public static PingController Instance
    {
        get
        {
            // The lazy lookup lets callers reach the instance before Awake has run.
            if (instance == null) instance = FindAnyObjectByType<PingController>();
            return instance;
        }
    }

    public static long TicksPerSecond = 50;
    private long _currentTick;
    public long CurrentTick => Interlocked.Read(ref _currentTick);

    [Header("Settings")]
    [SerializeField] private float pingInterval = 1f;

    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI pingText;

    private int currentPingMs;
    private bool skipNextIncrement; 

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // Destroys only the duplicate component, not its GameObject.
            Destroy(this);
            return;
        }
        instance = this;
    }

    private void SetTick(long newValue) => Interlocked.Exchange(ref _currentTick, newValue);
    public void IncrementTick() => Interlocked.Increment(ref _currentTick);

    private void Start()
    {
        StartCoroutine(PingRoutine());
    }

    void FixedUpdate()
    {
        if (!ShouldSkipIncrement())
        {
            IncrementTick();
        }
    }

    private IEnumerator PingRoutine()
    {
        while (true)
        {
            if (Player.Data.Client != 0)
                SendPing();

            yield return new WaitForSeconds(pingInterval);
        }
    }

    private void SendPing()
    {
        var pingAction = new RpcActionLatencyCheck()
        {
            timestamp = System.DateTime.Now.Ticks
        };

        ClientBehaviour.Instance.Rpc(pingAction, false);
    }

    /// <summary>
    /// Consumes the flag: returns true once, then false until CalculatePing sets it again.
    /// </summary>
    public bool ShouldSkipIncrement()
    {
        if (skipNextIncrement)
        {
            skipNextIncrement = false;
            return true; 
        }
        return false;
    }

    public void CalculatePing(long sentTicks, long serverTick)
    {
        long roundTripTicks = System.DateTime.Now.Ticks - sentTicks;
        currentPingMs = (int)(roundTripTicks / System.TimeSpan.TicksPerMillisecond);

        // Half the round trip in fixed steps: an 80 ms ping with a 0.02 s fixed step gives 40 / 20
        // = 2 ticks added to the server's tick.
        int latencyFixedUpdates = Mathf.RoundToInt((float)(currentPingMs / 2.0 / 1000.0 / Time.fixedDeltaTime));
        long predictedServerTick = serverTick + latencyFixedUpdates; 

        long localTick = CurrentTick;
        long drift = predictedServerTick - localTick;

        // Drift beyond 10 ticks snaps straight to the prediction; smaller drift moves one tick per
        // ping. For example, server 1000 plus 2 gives 1002 against a local 999, a drift of 3, so
        // the tick becomes 1000.
        if (drift > 10 || drift < -10)
        {
            SetTick(predictedServerTick);
        }

        else if (drift > 0) 
        {
            SetTick(localTick + 1);
        }

        else if (drift < 0) 
        {
            skipNextIncrement = true; // Pause time on the next physics frame
        }
        UpdateUI();

    }

    private void UpdateUI()
    {
        if (pingText != null)
        {
            pingText.text = $"{currentPingMs} ms";
            
            // Change color based on quality
            if (currentPingMs < 60) pingText.color = Color.green;
            else if (currentPingMs < 150) pingText.color = Color.yellow;
            else pingText.color = Color.red;
        }
    }
}
