/*
 * Checks that Command writes its parameters in the order added and that Parse reads a line back
 * the same way. It also checks the inputs Parse rejects, and that Execute returns a failed write's
 * exception without raising any event.
 */
using System;
using System.IO.Ports;
using PRL0HA216V1;
using Xunit;

public class CommandTests
{
    [Fact]
    public void ALineIsWrittenInTheOrderAddedAndParsedBack()
    {
        var Command = new Command("CMD");
        Command.Add(new PRL0HA216V1.Data.Parameter("NAME", "MASTER"));
        Command.Add(new PRL0HA216V1.Data.Parameter("INDEX", 8));
        // The Card value is written through its ToString, giving the bare number.
        Command.Add(new PRL0HA216V1.Data.Parameter("VALUE", new PRL0HA216V1.Data.Card("0012345678")));
        Assert.Equal("CMD;NAME=MASTER;INDEX=8;VALUE=0012345678", Command.ToString());

        // TEXT=A=B is split at its first '=', and the trailing \r is trimmed, so ToString rebuilds
        // the line exactly.
        var Reply = Command.Parse("CMD;ID=7;TEXT=A=B;VALUE=OK\r");
        Assert.Equal("7", Reply.GetValue("ID"));
        Assert.Equal("A=B", Reply.GetValue("TEXT"));
        Assert.Equal("OK", Reply.GetValue("VALUE"));
        Assert.Null(Reply.GetValue("NAME"));
        Assert.Equal("CMD;ID=7;TEXT=A=B;VALUE=OK", Reply.ToString());
    }

    [Theory]
    [InlineData("")]
    [InlineData("\r")]
    [InlineData("CMD;ID=7;VALUE")]
    public void ParseGivesNullForABlankLineOrAFieldWithoutEquals(string Line)
    {
        Assert.Null(Command.Parse(Line));
    }

    [Fact]
    public void ExecuteReturnsTheWriteErrorAndRaisesNothing()
    {
        var Command = new Command("CMD") { TimeOut = 50 };
        bool Raised = false;
        Command.Executed += (Sender) => Raised = true;
        Command.TimeOuted += (Sender) => Raised = true;

        // The SerialPort is never opened, so WriteLine throws InvalidOperationException and
        // Execute returns it.
        Assert.IsType<InvalidOperationException>(Command.Execute(new SerialPort("missing")));
        // 200 ms is four times the TimeOut, long enough for TimeOuted to have fired if a timer had
        // been started.
        System.Threading.Thread.Sleep(200);
        Assert.False(Raised);
    }
}
