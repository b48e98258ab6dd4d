/*
 * Every test makes a fresh temp folder and starts a Controller there, so its serial link exists.
 * It then builds an SDK on that link with an empty card database and counts PortConnected. Tests
 * change the Controller's fields or type lines into it, drive the SDK, and poll with Until until
 * both sides agree, or fail when the time limit passes. Connect returns only once the first
 * connection and the date command have come through. Dispose stops the SDK before the Controller
 * closes the link and the folder is removed.
 */
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Device;
using PRL0HA216V1;
using Xunit;

// Each test runs the SDK as SDK.cs builds it, with its real timers, against the controller's
// stand-in on a pseudo-terminal.
public class SDKTests : System.IDisposable
{
    private readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    private readonly Controller Device;
    private readonly SDK SDK;
    /// <summary>
    /// This counts PortConnected, which tells the first connection from a later reconnection.
    /// </summary>
    private int Connected;

    public SDKTests()
    {
        this.Device = new Controller(Path.Combine(this.Folder, "tty"), "0000000001");
        // The Controller starts first because its Start waits until the link files exist, and the
        // SDK opens that same path.
        this.Device.Start();
        this.SDK = new SDK(Path.Combine(this.Folder, "tty"), 0, CardTests.NewDatabase(this.Folder, "cards.db"));
        this.SDK.PortConnected += (Sender) => this.Connected++;
    }

    public void Dispose()
    {
        // The SDK is stopped before the Controller closes its side and kills socat.
        this.SDK.Stop();
        this.Device.Dispose();
        Directory.Delete(this.Folder, true);
    }

    private static void Until(System.Func<bool> Condition, int Seconds = 5)
    {
        var Clock = Stopwatch.StartNew();

        // The condition is polled every 20 ms, and the assertion fails once Seconds have elapsed.
        while (!Condition())
        {
            Assert.True(Clock.Elapsed.TotalSeconds < Seconds, "timed out");
            Thread.Sleep(20);
        }
    }

    // Returns once the link is up and the device has been given the date.
    private void Connect()
    {
        this.SDK.Start();
        // Waiting for Device.Date as well means the date command was answered, not just that the
        // port opened.
        Until(() => this.Connected == 1 && this.Device.Date != null);
    }

    [Fact]
    public void StartConnectsSetsTheClockAndThenSwitchesTheReaderOn()
    {
        // Before is read ahead of Connect, so a minute rolling over during the connection still
        // matches one of the two readings.
        string Before = System.DateTime.Now.ToString("HH.mm");
        this.Connect();

        Assert.Contains(this.Device.Time, new[] { Before, System.DateTime.Now.ToString("HH.mm") });
        var Calendar = new PersianCalendar();
        // Device.Date is the long form, day, month name, year. Only its ends are checked here, and
        // the month name is checked through the fixed example below.
        Assert.StartsWith(Calendar.GetDayOfMonth(System.DateTime.Today) + " ", this.Device.Date);
        Assert.EndsWith(" " + Calendar.GetYear(System.DateTime.Today), this.Device.Date);
        Assert.Equal("22 آذر 1405", new PRL0HA216V1.Data.Date(1405, 9, 22).ToLongString());
        // The reader is still off right after connecting and is switched on within 3 s.
        Assert.False(this.Device.ReaderEnabled);
        Until(() => this.Device.ReaderEnabled, 3);

        // Stop closes the port; Start after it sends the checks again.
        this.SDK.Stop();
        int Replies = 0;
        // Any reply after the second Start shows that the port was opened again.
        this.SDK.DataReceived += (Sender, Line) => Replies++;
        this.SDK.Start();
        Until(() => Replies > 0);
    }

    [Fact]
    public void RefreshReadsWhatTheDeviceHolds()
    {
        // These are set on the device before connecting. Masters[11] is door 3's second key, at
        // 2*5+1 with five keys per door.
        this.Device.Operations[2] = "OPEN";
        this.Device.Locks[2] = "2";
        this.Device.Masters[11] = "0011111111";
        bool Refreshed = false;
        this.SDK.Refreshed += (Sender) => Refreshed = true;
        this.Connect();

        this.SDK.Refresh();
        Until(() => Refreshed);

        Assert.Equal(DoorOperation.Open, this.SDK.Doors[2].Operation);
        Assert.Equal(2, this.SDK.Doors[2].Lock);
        // Empty key slots read back as "0000000000".
        Assert.Equal(new[] { "0000000000", "0011111111", "0000000000", "0000000000", "0000000000" }, System.Array.ConvertAll(this.SDK.Doors[2].Keys, (Key) => Key.Number));
        Assert.Equal(DoorOperation.Command, this.SDK.Doors[3].Operation);
    }

    [Fact]
    public void SaveWritesTheDoorsAndTheHallNames()
    {
        // Doors[1].Keys[2] is stored in Masters[7] (1*5+2).
        this.SDK.Doors[1].Operation = DoorOperation.Open;
        this.SDK.Doors[1].Lock = 3;
        this.SDK.Doors[1].Keys[2] = new PRL0HA216V1.Data.Card("0012345678");
        this.SDK.Salons[3].Name = "ورودی";
        bool Saved = false;
        this.SDK.Saved += (Sender) => Saved = true;
        this.Connect();

        this.SDK.Save();
        Until(() => Saved);

        Assert.Equal("OPEN", this.Device.Operations[1]);
        Assert.Equal("3", this.Device.Locks[1]);
        Assert.Equal("0012345678", this.Device.Masters[7]);
        // Halls left unchanged are written with their default names.
        Assert.Equal(new[] { "سالن 1", "سالن 2", "سالن 3", "ورودی" }, this.Device.Salons);
    }

    [Fact]
    public void DoorOpenReachesTheDevice()
    {
        this.Connect();

        // Doors[3] is reported as door 4 on the device's screen.
        this.SDK.Doors[3].Open(DoorAction.Close, 7);

        Until(() => this.Device.Screen == "door 4: CLOSE for 7 s");
    }

    [Fact]
    public void TheDevicesOwnMessagesRaiseEvents()
    {
        // Only 0012345678 is in the card file, so "card 0099999999" raises nothing, and six lines
        // give six events.
        Card.Copy(Path.Combine(this.Folder, "cards.db"), new List<string> { "0012345678" });
        this.SDK.Load();
        var Events = new List<string>();
        this.SDK.Doors[1].DoorOpened += (Sender) => Events.Add("opened " + ((Door)Sender).Index);
        this.SDK.Doors[1].DoorClosed += (Sender) => Events.Add("closed " + ((Door)Sender).Index);
        this.SDK.Reader.CardRecevied += (Sender, Number) => Events.Add("card " + Number);
        this.SDK.SalonChanged += (Sender) => Events.Add("changed " + this.SDK.SelectedSalon.Index);
        this.SDK.SalonSelected += (Sender) => Events.Add("selected " + this.SDK.SelectedSalon.Index);
        this.Connect();

        foreach (string Line in new[] { "door 2 open", "door 2 close", "card 0099999999", "card 0012345678", "salon 3", "salon 3" })
        {
            this.Device.Type(Line);
            Thread.Sleep(100);
        }

        Until(() => Events.Count == 6);
        // The two "salon 3" lines give changed once and selected twice.
        Assert.Equal(new[] { "opened 2", "closed 2", "card 0012345678", "changed 3", "selected 3", "selected 3" }, Events);
    }

    [Fact]
    public void MessagesHallScreenAndResetReachTheDevice()
    {
        int Shown = 0;
        this.SDK.MessageShown += (Sender) => Shown++;
        this.SDK.SalonShown += (Sender) => Shown++;
        this.Connect();

        this.SDK.ShowMessage("سلام", 5, MessageBoxIcon.Warning);
        // The icon arrives upper-cased, and the text is decoded back from hex.
        Until(() => Shown == 1 && this.Device.Screen == "WARNING: سلام for 5 s");
        this.SDK.ShowSalon(9);
        Until(() => Shown == 2 && this.Device.Screen == "halls for 9 s");

        // Reset brings the device back to its defaults: keys cleared and lock 1.
        this.Device.Masters[0] = "0012345678";
        this.Device.Locks[0] = "4";
        this.SDK.Reset();
        Until(() => this.Device.Masters[0] == null && this.Device.Locks[0] == "1");
    }

    [Fact]
    public void TheLinkIsLostAfterThreeMissedChecksAndComesBack()
    {
        bool Disconnected = false;
        this.SDK.PortDisconnected += (Sender) => Disconnected = true;
        this.Connect();

        var Clock = Stopwatch.StartNew();
        this.Device.Type("off");
        Until(() => Disconnected, 15);
        // The link is not dropped at the first silence; more than 4 s pass before PortDisconnected
        // fires.
        Assert.True(Clock.Elapsed.TotalSeconds > 4);
        // No connection is counted while the device is silent.
        Assert.Equal(1, this.Connected);

        this.Device.Type("on");
        // When the device speaks again, PortConnected fires a second time.
        Until(() => this.Connected == 2, 10);
    }
}
