/*
 * Counts failures, and once the threshold is reached, blocks calls until openCooldown seconds of
 * game time have passed since the last failure. The first CanExecute after that switches to
 * HalfOpen and returns true, as does every later call until an outcome is reported. OnSuccess
 * closes the breaker and resets the count. A failure in HalfOpen reopens it at once, because the
 * count was never reset.
 */
using UnityEngine;

public class CircuitBreaker
{
    public enum State { Closed, Open, HalfOpen }
    public State CurrentState { get; private set; } = State.Closed;

    private int failureCount = 0;
    private readonly int failureThreshold;
    private readonly float openCooldown;
    private float lastFailureTime;

    public CircuitBreaker(int failureThreshold, float openCooldown)
    {
        this.failureThreshold = failureThreshold;
        this.openCooldown = openCooldown;
    }

    public bool CanExecute()
    {
        if (CurrentState == State.Open)
        {
            if (Time.time - lastFailureTime >= openCooldown)
            {
                CurrentState = State.HalfOpen;
                return true; // Allow one test request
            }
            return false; // Block requests
        }

        return true;
    }

    public void OnSuccess()
    {
        failureCount = 0;
        CurrentState = State.Closed;
    }

    public void OnFailure()
    {
        failureCount++;
        lastFailureTime = Time.time;

        if (failureCount >= failureThreshold)
            CurrentState = State.Open; // Stop future requests
    }
}
