/*
 * Checks that a timer given a count of 3 raises Tick three times and Finished once, and that with
 * a count of 0 it keeps ticking until disabled, then raises Finished once.
 */
using System.Threading;
using Xunit;
using Timer = PRL0HA216V1.Threading.Timer;

public class TimerTests
{
    [Fact]
    public void ItTicksCountTimesThenFinishesOnce()
    {
        var Timer = new Timer(10, 10, 3);
        int Ticks = 0, Finished = 0;
        Timer.Tick += (Sender) => Ticks++;
        Timer.Finished += (Sender) => Finished++;

        Timer.Enabled = true;
        Thread.Sleep(300);
        Timer.Enabled = false;

        Assert.Equal(3, Ticks);
        Assert.Equal(1, Finished);
        Assert.False(Timer.Enabled);
    }

    [Fact]
    public void WithoutACountItTicksUntilDisabledAndThenFinishes()
    {
        var Timer = new Timer(10, 10, 0);
        int Ticks = 0, Finished = 0;
        Timer.Tick += (Sender) => Ticks++;
        Timer.Finished += (Sender) => Finished++;

        Timer.Enabled = true;
        Thread.Sleep(200);
        Timer.Enabled = false;
        // Ticks is read right after disabling so the later sleep can show that no tick arrives
        // once Enabled is false.
        int Seen = Ticks;
        Thread.Sleep(100);

        Assert.True(Seen > 3);
        Assert.Equal(Seen, Ticks);
        Assert.Equal(1, Finished);
    }
}
