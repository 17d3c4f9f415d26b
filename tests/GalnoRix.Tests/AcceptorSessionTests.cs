/*
 * Drives a real QuickFixService acceptor over TCP with the in-process Initiator and checks what
 * the service records: connection status changes, one valid order, and the MessageReject it sends
 * back for an order without a Symbol. A fresh logon must start with an empty log. A second test
 * builds the service in an empty directory and expects an Error log entry from the constructor
 * instead of an exception.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Xunit;

namespace GalnoRix.Tests;

public class AcceptorSessionTests
{
    [Fact]
    public void SessionIsValidatedLoggedAndDrivesTheStatus()
    {
        WorkDir.Create();
        var service = WorkDir.StartService();
        var statusChanges = 0;
        service.OnConnectionStatusChanged += () => statusChanges++;
        try
        {
            using (var initiator = new Initiator())
            {
                WorkDir.WaitFor(() => service.IsConnected);
                Assert.True(statusChanges > 0);

                initiator.SendOrder(withSymbol: true);
                initiator.SendOrder(withSymbol: false);
                // Two entries are expected: the valid order (App) and the acceptor's reject
                // (Admin). The order without a Symbol is not listed as an App message.
                WorkDir.WaitFor(() => service.GetMessagesOrderedBySequence().Count() == 2);

                var messages = service.GetMessagesOrderedBySequence().ToList();
                // Sequence 2, because ResetOnLogon=Y gives the Logon sequence 1 and the valid
                // order is the next message.
                var valid = messages.Single(m => m.MessageSource == "App" && m.SequenceNumber == 2);
                Assert.Equal("NewOrderSingle", valid.MessageTypeDesc);
                Assert.Contains("55=AAPL^A", valid.Content);
                Assert.False(valid.IsRejected);

                var reject = messages.Single(m => m.MessageSource == "Admin");
                Assert.True(reject.IsRejected);
                Assert.Equal("3", reject.MessageType);
                Assert.Equal("MessageReject", reject.MessageTypeDesc);
                Assert.Equal("Required tag missing", reject.RejectionReason);
                // The reject goes out from the acceptor, so its sender is the acceptor's own
                // CompID.
                Assert.Equal("TARGET", reject.SenderCompID);

                initiator.Logout();
                WorkDir.WaitFor(() => !service.IsConnected);
            }

            // A second logon starts an empty log.
            using (new Initiator())
            {
                WorkDir.WaitFor(() => service.IsConnected);
                Assert.Empty(service.GetMessagesOrderedBySequence());
            }
        }
        finally
        {
            service.StopAcceptor();
        }
    }

    [Fact]
    public void StartWithoutConfigLogsTheFailure()
    {
        // A fresh empty directory, so simpleacc.cfg is missing when the constructor looks for it.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("galnorix").FullName);
        var logger = new FakeLogger<QuickFixService>();

        new QuickFixService(logger);
        Assert.Equal(LogLevel.Error, logger.LatestRecord.Level);
    }
}
