using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Timer's rules: the motor heartbeat, the tutorials and the viewer rest on them.
    public class TimerTests : EngineTest
    {
        [Fact]
        public void UpdateIsTrueOnceWhenTheTimeIsReached()
        {
            var t = new Timer();
            Assert.False(t.running || t.ended);
            // A timer that was never started never reports an end.
            Assert.False(t.Update(1f));
            t.Start(0.5f);
            Assert.True(t.running);
            Assert.False(t.Update(0.3f));
            // 0.3 s of 0.5 s is progress 0.6.
            Assert.Equal(0.6f, t.progress, 3);
            Assert.True(t.Update(0.3f));
            Assert.True(t.ended && !t.running && t.progress == 1f);
            // Update is true only on the update that reaches the time.
            Assert.False(t.Update(0.3f));
            t.Start(1f);
            Host.Frame(0.6f);
            // A negative time, like no argument, takes the time from the frames: 0.6 s, then 1.2 s
            // of 1.
            Assert.False(t.Update(-1f));
            Host.Frame(0.6f);
            Assert.True(t.Update());
            t.Start(0f);
            // A zero time ends on the first update, even an update of zero.
            Assert.True(t.Update(0f));
            t.Start(2f);
            t.ForceEnd();
            Assert.True(t.ended && t.progress == 1f);
            var o = new OldTimer();
            o.Start(0.2f, OldTimer.Type.NORMAL);
            Assert.False(o.Update(0.1f));
            Assert.True(o.Update(0.1f));
            Assert.False(o.running);
        }
    }
}
