/*
 * Frame-driven timers built on Time.deltaTime. Each fires at a repeating interval. Charge and
 * CoolDown count a requested duration down to zero, and progress reports how far that countdown
 * has gone. RandomTimer repeats Each with a new random interval after every firing. now measures
 * wall-clock seconds since its own first call.
 */
using UnityEngine;
using System;

namespace TORDAZA {

public struct Chronos {
    public static long first_now = 0;
    public static double last_time;

    public float t;

    public float request;

    public static float  now() {
        if (first_now == 0) {
            first_now = DateTime.UtcNow.Ticks;
            return 0;
        }
        // Ticks are 100 ns, so dividing by 1e7 gives seconds; the first call returns 0 and sets
        // the origin.
        long dt = DateTime.UtcNow.Ticks - first_now;

        if (dt == 0) {
            return 0;
        }

        return (float) (dt / 1e7);
    }

    // for frame counting is at this one
    public static float delta {
        get{ return Time.deltaTime; }
    }

    public float Reset() {
        var x = t;
        t = 0;
        return x;
    }
    public bool Each( float secs ) {
        if (t < 0) {
            t = 0;
        }

        t += delta;
        
        if ( t > secs ) {
            if ( secs > 0 ) {
                // Keeps the overshoot: with secs 1 and t 1.25, t becomes 0.25, so the next firing
                // is not delayed.
                t = t % secs;
            }
            else {
                t = 0;
            }
            return true;
        }
        else {
            return false;
        }
    }

    public float progress {
        get {
            if ( request == 0 ) {
                return 0;
            }
            if( t <= 0 ) {
                return 0;
            }
            return 1f - ( t / request );
        }
    }

    public bool Charge( float secs ) {
        bool first = t <= 0;
        request = t = secs;
        return first;
    }

    public bool CoolDown() {
        t -= delta;
        if ( t < 0 ) {
            t = 0;
            return false;
        }
        else {
            return true;
        }
    }

}

[System.Serializable]
public struct RandomTimer {
    public float min, max;

    Chronos timer;
    float t;   
    
    public void Reset() {
        timer.Reset();
        t = 0;
    }
    public bool Test() {
        if ( timer.Each( t ) ) {
            t = UnityEngine.Random.Range( min, max );
            return true;
        }
        return false;
    }
}


}
