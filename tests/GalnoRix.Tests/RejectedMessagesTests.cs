/*
 * Checks the rejected-message list of QuickFixService. AddRejectedMessage keeps it apart from the
 * main log, it is sorted by sequence on read, and adding raises no OnMessageReceived.
 * SaveRejectedMessagesToCsv writes it with an extra reason column.
 */
using GalnoRix.FIXCode;
using Xunit;

namespace GalnoRix.Tests;

public class RejectedMessagesTests
{
    [Fact]
    public void RejectedListIsOrderedBySequenceAndSavedToCsv()
    {
        // No config file here, so the service starts no acceptor.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("galnorix").FullName);
        var service = WorkDir.StartService();
        var refreshes = 0;
        service.OnMessageReceived += () => refreshes++;

        // Added as 7 then 4, so the ordered read has to sort.
        service.AddRejectedMessage(new QuickFixMessage { SequenceNumber = 7, MessageType = "3", Content = "35=3^A34=7^A", RejectionReason = "Value is incorrect" });
        service.AddRejectedMessage(new QuickFixMessage { SequenceNumber = 4, MessageType = "3", Content = "35=3^A34=4^A", RejectionReason = "Required tag missing" });

        Assert.Equal(new[] { 4, 7 }, service.GetRejectedMessagesOrderedBySequence().Select(m => m.SequenceNumber));
        Assert.Empty(service.GetMessagesOrderedBySequence());
        Assert.Equal(0, refreshes);

        service.SaveRejectedMessagesToCsv("rejected.csv");
        // The header separates names with ", ", while data rows use a bare comma and put Content
        // and RejectionReason in quotes.
        Assert.Equal(new[]
        {
            "SequenceNumber, MessageType, Content, RejectionReason",
            "4,3,\"35=3^A34=4^A\",\"Required tag missing\"",
            "7,3,\"35=3^A34=7^A\",\"Value is incorrect\""
        }, File.ReadAllLines("rejected.csv"));
    }
}
