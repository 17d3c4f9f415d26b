/*
 * Renders the FixAcceptor page against the QuickFixService singleton and feeds it through
 * AddMessage and ChangeConnectionStatus, so no socket is involved. Checks the status text and the
 * grid's sequence order and colours. Also checks the details card, which splits Content on "^A"
 * and names each tag from the dictionary. Further tests cover the row copy button, the CSV export,
 * and that disposing the page leaves no handlers on either service event.
 */
using System.Reflection;
using Bunit;
using GalnoRix.FIXCode;
using GalnoRix.Pages;
using Xunit;

namespace GalnoRix.Tests;

public class FixAcceptorPageTests : PageContext
{
    /// <summary>
    /// Builds the same App order for any sequence number, so a test can rebuild the expected
    /// content.
    /// </summary>
    private static QuickFixMessage Order(int sequenceNumber) => new()
    {
        SequenceNumber = sequenceNumber,
        MessageSource = "App",
        MessageType = "D",
        MessageTypeDesc = "NewOrderSingle",
        SenderCompID = "SENDER",
        TargetCompID = "TARGET",
        // A ClOrdID may itself hold "^A", which cuts a piece with no numeric tag from it.
        Content = $"8=FIXT.1.1^A35=D^A34={sequenceNumber}^A11=A^Ax=1^A55=AAPL^A10=000^A"
    };

    private static readonly QuickFixMessage Reject = new()
    {
        SequenceNumber = 3,
        MessageSource = "Admin",
        MessageType = "3",
        MessageTypeDesc = "MessageReject",
        Content = "8=FIXT.1.1^A35=3^A34=3^A45=3^A58=Required tag missing^A10=000^A",
        RejectionReason = "Required tag missing",
        IsRejected = true
    };

    [Fact]
    public void RowsAndStatusFollowTheServiceAndSelectionNamesTheTags()
    {
        var cut = Render<FixAcceptor>();
        Assert.Equal("Disconnected", cut.Find("p span").TextContent);
        Assert.Contains("Select a message to see details", cut.Markup);

        QuickFix.ChangeConnectionStatus(true);
        QuickFix.AddMessage(Reject);
        QuickFix.AddMessage(Order(2));
        // The rows show up only after the page re-renders for the service events, so the assertion
        // is retried until it holds.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tr.rz-data-row").Count));
        Assert.Equal("Connected", cut.Find("p span").TextContent);

        // Rows are in sequence order; only the reject's type is red.
        var types = cut.FindAll("tr.rz-data-row span[style]");
        // Reject was added first but has sequence 3. The order with sequence 2 therefore comes
        // first: green, then red.
        Assert.Equal(new[] { "color: green", "color: red" }, types.Select(t => t.GetAttribute("style")));
        Assert.Equal("MessageReject", types[1].TextContent);

        // Selects the order. The last card on the page is the details card.
        cut.FindAll("tr.rz-data-row")[0].Click();
        var details = cut.FindAll(".rz-card")[^1];
        Assert.Contains("Sequence Number: 2", details.TextContent);
        Assert.Contains("Message Type: NewOrderSingle", details.TextContent);
        var tags = details.QuerySelectorAll("tr.rz-data-row").Select(r => string.Join("|", r.QuerySelectorAll("td").Select(c => c.TextContent.Trim())));
        // The "x=1" piece is dropped because its tag is not a number. The other six tags keep
        // their message order and get their dictionary names.
        Assert.Equal(new[] { "8|BeginString|FIXT.1.1", "35|MsgType|D", "34|MsgSeqNum|2", "11|ClOrdID|A", "55|Symbol|AAPL", "10|CheckSum|000" }, tags);
        // The order has no RejectionReason, so no reason line is shown.
        Assert.DoesNotContain("Rejection Reason", details.TextContent);

        cut.FindAll("tr.rz-data-row")[1].Click();
        details = cut.FindAll(".rz-card")[^1];
        Assert.Contains("Message Type: MessageReject", details.TextContent);
        Assert.Equal("Rejection Reason: Required tag missing", details.QuerySelector("p[style='color: red;']")!.TextContent);
    }

    [Fact]
    public void CopyButtonPutsItsRowOnTheClipboard()
    {
        // Seeded with "before", so the test fails if the click copies nothing.
        TextCopy.ClipboardService.SetText("before");
        QuickFix.AddMessage(Order(2));
        QuickFix.AddMessage(Order(4));
        var cut = Render<FixAcceptor>();

        // Row 1 is sequence 4, and its first button copies that row's Content.
        cut.FindAll("tr.rz-data-row")[1].QuerySelector("button")!.Click();
        Assert.Equal(Order(4).Content, TextCopy.ClipboardService.GetText());
    }

    [Fact]
    public void SaveButtonWritesMessagesInSequenceOrder()
    {
        QuickFix.AddMessage(Order(5));
        QuickFix.AddMessage(Reject);
        var cut = Render<FixAcceptor>();

        cut.FindAll("button").Single(b => b.TextContent.Contains("Save Messages to CSV")).Click();
        // A header, then one line per message, sorted by sequence even though Reject was added
        // second. Content is in quotes.
        Assert.Equal(new[]
        {
            "SequenceNumber, MessageType, Content",
            $"3,3,\"{Reject.Content}\"",
            $"5,D,\"{Order(5).Content}\""
        }, File.ReadAllLines("messages.csv"));
    }

    [Fact]
    public async Task LeavingThePageLetsGoOfTheServiceEvents()
    {
        Render<FixAcceptor>();
        await DisposeComponentsAsync();

        // Reads each event's backing delegate through reflection. Null means the page removed
        // every handler it added.
        foreach (var name in new[] { "OnMessageReceived", "OnConnectionStatusChanged" })
        {
            Assert.Null(typeof(QuickFixService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(QuickFix));
        }
    }
}
