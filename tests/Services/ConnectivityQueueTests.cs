/*
 * Checks how a ConnectivityQueue reports a queued server query that gets no answer, with and
 * without the offline flag. The queue is built without an internet connectivity object, and
 * RunQueued waits for the query's finished event, which the inline host raises without a UI loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.PelroZo;
using Xunit;

namespace GarvelixPelroZo.Tests.Services
{
    public class ConnectivityQueueTests
    {
        /// <summary>Runs the queue's UI-thread hand-offs at once, as the program's host would on its UI thread.</summary>
        class Host : IDataManagerHost
        {
            public void EnqueueOperation(Action operation) { operation(); }
            public bool RunOnUIThread(Action action) { action(); return true; }
            public bool CanLoadData(Garvelix.Aviation.Loaders.ChartFileEmbeddedFile file) { return true; }
        }

        static string ClosedPortUrl()
        {
            // A port on this machine that was free a moment ago: nothing answers there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port + "/core/Chart/List";
        }

        static ServerQueryFinishedEventArgs RunQueued(ConnectivityQueue queue, QueuedServerQuery query)
        {
            ServerQueryFinishedEventArgs result = null;
            var done = new ManualResetEvent(false);
            // The handler is attached before the job is queued so a query that fails at once is
            // not missed; 30 seconds bounds the wait.
            query.FinishedUiThread += (s, e) => { result = e; done.Set(); };
            queue.EnqueueJob(query);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            return result;
        }

        [Fact]
        public void AQueuedQueryReportsAFailureWhenNoServerAnswers()
        {
            var queue = new ConnectivityQueue(new Host(), null);
            JobFinishedEventArgs previewed = null;
            // The preview event must carry the very exception the query reports, which Assert.Same
            // checks.
            queue.PreviewJobFinished += (s, e) => previewed = e;

            var result = RunQueued(queue, new QueuedServerQuery(Guid.NewGuid(), ClosedPortUrl(), "Testing"));

            Assert.False(result.Success);
            Assert.NotNull(result.Exception);
            Assert.Null(result.DownloadedBytes);
            Assert.Same(result.Exception, previewed.Exception);
            // Because messages are not suppressed, the failure is logged as a severe message.
            Assert.Equal(MessageSeverity.Severe, queue.MessageLog.GetMessagesSynchronized()[0].Severity);
        }

        [Fact]
        public void WhileOfflineAQueuedQueryFailsWithoutTryingTheServer()
        {
            // Offline must fail the query with InvalidOperationException, and suppression must
            // leave the message log empty.
            var queue = new ConnectivityQueue(new Host(), null) { Offline = true, SuppressErrorMessages = true };

            var result = RunQueued(queue, new QueuedServerQuery(Guid.NewGuid(), ClosedPortUrl(), "Testing"));

            Assert.False(result.Success);
            Assert.IsType<InvalidOperationException>(result.Exception);
            Assert.Empty(queue.MessageLog.GetMessagesSynchronized());
        }
    }
}
