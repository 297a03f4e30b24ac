using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IosSoftwareManager.DownloadUtility;
using IosSoftwareManager.utillity;
using Xunit;

// DownloadIpswTask logs through ui_utillity.logIt and reports through the WPF dispatcher, so it
// can't run under Mono; these cover the parts of the engine that touch no WPF type.
public class DownloadEngineTests
{
    class ProbeTask : IpswTask
    {
        public readonly List<string> Runs = new List<string>();
        public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
        public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();

        protected override void startDownloadTask(string source, string destination, CancellationToken token)
        {
            lock (Runs) Runs.Add("start");
            Started.Set();
            bool cancelled = token.WaitHandle.WaitOne(Runs.Count == 1 ? 10000 : 200);
            lock (Runs) Runs.Add(cancelled ? "cancelled" : "end");
            if (Runs.Count == 4) Ended.Set();
        }

        public int Percentage(long done, long total) => getDownloadPercentage(done, total);
        public float Speed(long bytes, int sec) => getDownloadSpeed(bytes, sec);
        public int SecondsLeft(float speed, long rest) => getDownloadEstimatedTimeSec(speed, rest);
    }

    [Fact]
    public void StationSwitchDeletesOnlyUnfinishedTempFiles()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        foreach (string f in new[] { "a.ipsw.temp", "b.dmg.temp", "a.ipsw", "b.dmg" })
            File.WriteAllText(Path.Combine(dir, f), "x");

        new HandleIpswHelper().deleteIncompleteTempFile(dir);

        Assert.Equal(new[] { "a.ipsw", "b.dmg" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void PausedTaskResumesWithAFreshTokenAfterTheCancelledRunEnds()
    {
        var task = new ProbeTask();
        task.runDownload();                      // returns while the run waits
        Assert.True(task.Started.Wait(5000));
        task.cancelDownload();
        task.runDownload();                      // resume, as IsAllPauseDownload does
        Assert.True(task.Ended.Wait(5000));
        Assert.Equal(new[] { "start", "cancelled", "start", "end" }, task.Runs);
    }

    [Fact]
    public void ProgressReaches100OnlyWhenDoneAndSpeedIsKBPerSecond()
    {
        var task = new ProbeTask();
        Assert.Equal(99, task.Percentage(999, 1000));        // subscribers complete an item at "100"
        Assert.Equal(100, task.Percentage(1000, 1000));
        Assert.Equal(1024f, task.Speed(2 * 1048576L, 2));    // VM_Main divides by 1024 for MB/s
        Assert.Equal(10, task.SecondsLeft(1024f, 10 * 1048576L));
        Assert.Equal(0, task.SecondsLeft(0f, 1048576L));     // a stalled second gives no estimate
    }

    // The download time window may run past midnight, and both ends count.
    [Fact]
    public void TimeWindowWrapsPastMidnightAndIncludesItsEnds()
    {
        DateTime from = DateTime.Parse("22:00"), to = DateTime.Parse("06:00");
        Assert.True(ui_utillity.isTimeBetween(DateTime.Parse("23:30"), from, to));
        Assert.True(ui_utillity.isTimeBetween(DateTime.Parse("06:00"), from, to));
        Assert.False(ui_utillity.isTimeBetween(DateTime.Parse("12:00"), from, to));
        Assert.False(ui_utillity.isTimeBetween(DateTime.Parse("12:00"), DateTime.Parse("08:00"), DateTime.Parse("09:00")));
    }
}
