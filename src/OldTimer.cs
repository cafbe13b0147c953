/// <summary>
/// The older timer: Update takes the time step, and returns true once, on the call that reaches
/// the duration, leaving progress at 1.
/// </summary>
public class OldTimer {
    public enum Type { NORMAL }

    float duration;
    float time;

    public bool  running  { get; private set; }
    public float progress { get; private set; }

    public void Start(float duration, Type type) {
        this.duration = duration;
        time = 0;
        progress = 0;
        running = true;
    }

    public bool Update(float dt) {
        if (!running) return false;
        time += dt;
        if (time < duration) {
            progress = time / duration;
            return false;
        }
        progress = 1;
        running = false;
        return true;
    }
}
