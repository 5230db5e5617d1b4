/*
 * Tests Server and Client against each other over loopback TCP. Each test gets a temp source
 * folder and a "target" folder inside it, where the Server saves, plus a free port. A Server
 * started through StartServer runs until Dispose cancels serverStop. Reports stands in for the
 * window's progress so a test can wait for a message. Some tests speak to one side by hand to
 * break a connection, join replies or send a bad name. The assembly attribute runs every test one
 * at a time, since several set the process-wide working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Transmitter.Tests {
    /// <summary>Collects what Server and Client report, as MainForm's Progress would show it.</summary>
    class Reports : IProgress<Tuple<string, string, int>> {
        /// <summary>
        /// Item1 goes to Lines, Item2 to Captions, and null parts are skipped. Lines also serves as
        /// the lock for both lists, since reports arrive from the transfer's threads.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        public readonly List<string> Captions = new List<string>();
        /// <summary>
        /// Called after the report is recorded, outside the lock, on the reporting thread.
        /// </summary>
        public Action<Tuple<string, string, int>> OnReport;

        public void Report(Tuple<string, string, int> value) {
            lock (Lines) {
                if (value.Item1 != null) Lines.Add(value.Item1);
                if (value.Item2 != null) Captions.Add(value.Item2);
            }
            OnReport?.Invoke(value);
        }

        public bool Has(string text) {
            lock (Lines) return Lines.Any(l => l.Contains(text));
        }

        public void WaitFor(string text) {
            // Waits up to 200 times at 50 ms, about 10 s, then fails with the missing text.
            for (int i = 0; i < 200 && !Has(text); i++) Thread.Sleep(50);
            Assert.True(Has(text), "no report containing: " + text);
        }
    }

    public class TransferTests : IDisposable {
        readonly string sourceDir, targetDir, oldDir;
        readonly string address;
        readonly CancellationTokenSource serverStop = new CancellationTokenSource();
        readonly Reports serverReports = new Reports();

        public TransferTests() {
            sourceDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            targetDir = Directory.CreateDirectory(Path.Combine(sourceDir, "target")).FullName;
            oldDir = Directory.GetCurrentDirectory();
            // The Server saves into the working directory.
            Directory.SetCurrentDirectory(targetDir);
            address = FreeAddress();
        }

        internal static string FreeAddress() {
            // Port 0 lets the system pick a free port. The probe is stopped so the Server can bind
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return address;
        }

        public void Dispose() {
            // Cancels the shared Server before its folder is deleted.
            serverStop.Cancel();
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(sourceDir, true);
        }

        string Source(string name, int size) {
            var data = new byte[size];
            // Seeding with the size gives the same bytes for a size on every run; size 0 makes an
            // empty file.
            new Random(size).NextBytes(data);
            string path = Path.Combine(sourceDir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        Task StartServer(bool checkCRC) {
            var task = new Server(address, checkCRC, serverReports).StartAsync(serverStop.Token);
            // Waits until the Server reports it is listening, so a client does not connect too
            // early.
            serverReports.WaitFor("In a waiting for incoming connection request");
            return task;
        }

        [Fact]
        public void SendsEveryFileInOrderAndTheReceiverSavesAndChecksThem() {
            StartServer(true);
            // The empty file's two replies come together; the sender must still read them apart.
            var files = new[] { Source("a.txt", 10), Source("empty.txt", 0), Source("b.bin", 5000), Source("c.dat", 2048) };
            var clientReports = new Reports();

            new Client(address, files, true, clientReports).StartAsync(CancellationToken.None).Wait(10000);

            foreach (var file in files) {
                // Each saved copy in target must equal its source byte for byte.
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(targetDir, Path.GetFileName(file))));
                serverReports.WaitFor("Checksum of the file [" + Path.GetFileName(file) + "] matches!");
            }
            Assert.Equal(new[] { "a.txt", "empty.txt", "b.bin", "c.dat" },
                clientReports.Lines.Where(l => l.Contains("] was sent successfully for ")).Select(l => l.Substring(6, l.IndexOf(']') - 6)));
            Assert.Contains("4 from 4", clientReports.Captions);
        }

        [Fact]
        public void AFileWhoseConnectionBrokeIsReceivedWhenItIsSentAgain() {
            StartServer(false);
            string file = Source("again.bin", 5000);
            // Opens the connection by hand, with the same opening message as
            // AFileNameOutsideTheWorkingDirectoryIsRefused. It then announces 5000 bytes and sends
            // only 1000.
            using (var peer = new TcpClient("127.0.0.1", int.Parse(address.Split(':')[1]))) {
                var stream = peer.GetStream();
                var reply = new byte[16];
                Action<string> send = s => { var b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); };
                send("2;1");
                stream.Read(reply, 0, reply.Length);
                send("again.bin;5000;");
                stream.Read(reply, 0, reply.Length);
                stream.Write(new byte[1000], 0, 1000);
                // The connection is reset in the middle of the file.
                peer.LingerState = new LingerOption(true, 0);
                peer.Client.Close(0);
            }
            serverReports.WaitFor("Error:  System.IO.IOException");

            new Client(address, new[] { file }, false, new Reports()).StartAsync(CancellationToken.None).Wait(10000);

            // The full resend must replace the partial file.
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(targetDir, "again.bin")));
        }

        [Fact]
        public void AChecksumMismatchIsLoggedAndTheNextFileStillGoes() {
            StartServer(true);
            var files = new[] { Source("first.bin", 3000), Source("second.bin", 20) };
            var clientReports = new Reports();

            // The sender computes no checksum, so the receiver cannot confirm either file.
            var send = new Client(address, files, false, clientReports).StartAsync(CancellationToken.None);

            Assert.True(send.Wait(10000));
            Assert.True(clientReports.Has("Checksum of the file [first.bin] does not match!"));
            Assert.True(clientReports.Has("Checksum of the file [second.bin] does not match!"));
            // The mismatch is only logged: the second file is still saved whole.
            Assert.Equal(File.ReadAllBytes(files[1]), File.ReadAllBytes(Path.Combine(targetDir, "second.bin")));
        }

        [Fact]
        public void StopEndsARunningSendAsCancelled() {
            StartServer(false);
            var stop = new CancellationTokenSource();
            // Cancels as soon as a report carries a progress above 0, which is during the 1 MiB
            // file.
            var clientReports = new Reports { OnReport = r => { if (r.Item3 > 0) stop.Cancel(); } };

            var send = new Client(address, new[] { Source("large.bin", 1 << 20) }, false, clientReports).StartAsync(stop.Token);

            // Wait wraps the cancellation in an AggregateException. IsCanceled shows the task
            // ended cancelled rather than faulted.
            Assert.Throws<AggregateException>(() => send.Wait(10000));
            Assert.True(send.IsCanceled);
            Assert.False(clientReports.Has("was sent successfully"));
        }

        [Fact]
        public void TheSenderTakesTwoRepliesThatArriveTogetherApart() {
            var receiver = new TcpListener(IPAddress.Loopback, 0);
            receiver.Start();
            var clientReports = new Reports();
            // A bare listener stands in for the Server, so the test decides how the replies are
            // split.
            var send = new Client("127.0.0.1:" + ((IPEndPoint)receiver.LocalEndpoint).Port, new[] { Source("empty.txt", 0) }, false, clientReports)
                .StartAsync(CancellationToken.None);
            using (var peer = receiver.AcceptTcpClient()) {
                var stream = peer.GetStream();
                var message = new byte[256];
                stream.Read(message, 0, message.Length);
                // '3' is the reply the Server gives to the opening message, as
                // AFileNameOutsideTheWorkingDirectoryIsRefused checks.
                stream.Write(new[] { (byte)'3' }, 0, 1);
                stream.Read(message, 0, message.Length);
                // For an empty file the Server's Receive and Success replies follow each other at once.
                stream.Write(Encoding.UTF8.GetBytes("30"), 0, 2);

                Assert.True(send.Wait(10000));
            }
            receiver.Stop();
            Assert.True(clientReports.Has("File [empty.txt] was sent successfully"));
        }

        [Theory]
        [InlineData("127.0.0.1")]
        [InlineData("127.0.0.1:")]
        [InlineData("localhost:2555")]
        public void AMalformedAddressIsRefusedBeforeAnythingStarts(string bad) {
            // No port, an empty port, and a host name in place of an IP address: both constructors
            // must throw before any connection.
            Assert.ThrowsAny<Exception>(() => new Server(bad, false, serverReports));
            Assert.ThrowsAny<Exception>(() => new Client(bad, new[] { Source("x.txt", 1) }, false, serverReports));
        }

        [Fact]
        public void AFileNameOutsideTheWorkingDirectoryIsRefused() {
            StartServer(false);
            using (var peer = new TcpClient("127.0.0.1", int.Parse(address.Split(':')[1]))) {
                var stream = peer.GetStream();
                var reply = new byte[16];
                Action<string> send = s => { var b = Encoding.UTF8.GetBytes(s); stream.Write(b, 0, b.Length); };

                send("2;1");
                Assert.Equal("3", Encoding.UTF8.GetString(reply, 0, stream.Read(reply, 0, reply.Length)));
                send("../escaped.txt;5;");

                // The name climbs out of target with "../".
                serverReports.WaitFor("Wrong file name ../escaped.txt");
            }
            // escaped.txt would have landed in the source folder, the parent of target.
            Assert.False(File.Exists(Path.Combine(sourceDir, "escaped.txt")));
        }
    }
}
