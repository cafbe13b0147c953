using UnityEngine;

/// <summary>
/// Counts time up to duration. Update returns true once, on the call that reaches duration; the
/// timer then stops, ended, with progress 1.
/// </summary>
[System.Serializable]
public class Timer
{
    public enum Type
    {
        NORMAL
    }

    public float duration;
    float time;

    public bool running { get; private set; }
    public bool ended { get; private set; }

    /// <summary>
    /// Elapsed share of duration, 0 to 1; setting it moves the elapsed time.
    /// </summary>
    public float progress
    {
        get { return duration > 0 ? Mathf.Clamp01(time / duration) : (ended ? 1 : 0); }
        set { time = value * duration; }
    }

    public void Start(float duration, Type type = Type.NORMAL)
    {
        this.duration = duration;
        time = 0;
        running = true;
        ended = false;
    }

    /// <summary>
    /// A negative dt, or none, advances by Time.deltaTime.
    /// </summary>
    public bool Update(float dt = -1)
    {
        if (!running) return false;
        time += dt < 0 ? Time.deltaTime : dt;
        if (time < duration) return false;
        ForceEnd();
        return true;
    }

    public void ForceEnd()
    {
        time = duration;
        running = false;
        ended = true;
    }

    public void Stop()
    {
        running = false;
    }
}
