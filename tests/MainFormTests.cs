/*
 * Works the Transmitter's main window from test threads. RunningTransmitter runs the program's own
 * entry point on an STA thread and waits for its MainForm. It hands out the form's private
 * controls by reflection and runs code on the form's thread through Invoke. WindowsCollection
 * makes it one shared fixture for the Windows collection. The tests type an address, press Start
 * and Stop, and check the log box, the log file, the buttons and the port.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Transmitter.Tests {
    /// <summary>
    /// Starts the Transmitter through its own Main, as a user does, and works its window. Mono's
    /// WinForms posts to the thread that made the first window, so the tests that make windows
    /// share one running program, started before any other window.
    /// </summary>
    public sealed class RunningTransmitter : IDisposable {
        public readonly MainForm Form;
        readonly Thread thread;

        public RunningTransmitter() {
            // ExecuteAssembly runs the assembly's entry point on this thread and returns only when
            // the program ends; Dispose waits for that with Join.
            thread = new Thread(() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(MainForm).Assembly.Location));
            // A new thread's apartment can only be set before Start, and WinForms windows need
            // STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Polls up to 200 times at 50 ms, about 10 s. The form must have a handle and not be
            // disposed, or Invoke on it fails.
            for (int i = 0; i < 200 && Form == null; i++) {
                Thread.Sleep(50);
                Form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.IsHandleCreated && !f.IsDisposed);
            }
            Assert.NotNull(Form);
        }

        public T Control<T>(string name) where T : Control {
            // Reads a private control field of MainForm. Reading its properties still has to go
            // through On or Do.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public T On<T>(Func<T> read) {
            // Invoke blocks until the delegate has run on the form's thread and returns its result
            // as object, hence the cast.
            return (T)Form.Invoke(read);
        }

        public void Do(Action act) {
            Form.Invoke(act);
        }

        public string WaitForLog(string text) {
            string shown = "";
            // Polls the log box about 10 s for the text and returns the whole box, so the caller
            // can check more.
            for (int i = 0; i < 200 && !shown.Contains(text); i++) {
                Thread.Sleep(50);
                shown = On(() => Control<TextBox>("logTB").Text);
            }
            Assert.Contains(text, shown);
            return shown;
        }

        public void Dispose() {
            // Closes the window on its own thread, then waits for the program thread to end.
            Do(Form.Close);
            thread.Join();
        }
    }

    [CollectionDefinition("Windows")]
    public class WindowsCollection : ICollectionFixture<RunningTransmitter> {
    }

    [Collection("Windows")]
    public class MainFormTests {
        readonly RunningTransmitter program;

        public MainFormTests(RunningTransmitter program) {
            this.program = program;
        }

        [Fact]
        public void ABadAddressIsLoggedToTheBoxAndTheFileBesideTheProgramAndNothingStarts() {
            string logPath = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), Debug.LogName);
            // The log's length before the click lets only text written by this test be checked.
            long before = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;

            program.Do(() => {
                // An address with no port.
                program.Control<TextBox>("addressTB").Text = "127.0.0.1";
                program.Control<Button>("startButton").PerformClick();
            });

            program.WaitForLog("Error: System.Exception: Wrong format of address 127.0.0.1");
            // Start is enabled again, so nothing was left running.
            Assert.True(program.On(() => program.Control<Button>("startButton").Enabled));
            // Mono lets no other stream of this process open the log while Debug holds it, so
            // another process reads it, as a user would.
            var cat = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cat", logPath) { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.Contains("Wrong format of address 127.0.0.1", cat.StandardOutput.ReadToEnd().Substring((int)before));
        }

        [Fact]
        public void AReceiveStartedInTheWindowSavesWhatIsSentAndStopEndsItAndFreesThePort() {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string oldDir = Directory.GetCurrentDirectory();
            string address = TransferTests.FreeAddress();
            try {
                Directory.SetCurrentDirectory(dir);
                // The file is made in the receiver's working directory, then moved out before
                // sending, so the sent.txt found here afterwards is the saved copy.
                File.WriteAllText("sent.txt", "payload");
                program.Do(() => {
                    program.Control<TextBox>("addressTB").Text = address;
                    program.Control<Button>("startButton").PerformClick();
                });
                program.WaitForLog("In a waiting for incoming connection request");
                // While the receive runs, Start is off.
                Assert.False(program.On(() => program.Control<Button>("startButton").Enabled));

                File.Move("sent.txt", Path.Combine(Path.GetTempPath(), "sent.txt"));
                // Sends from the temp path, without a checksum, and waits up to 10 s.
                new Client(address, new[] { Path.Combine(Path.GetTempPath(), "sent.txt") }, false, new Reports()).StartAsync(CancellationToken.None).Wait(10000);
                program.WaitForLog("File [sent.txt] was received successfully");
                Assert.Equal("payload", File.ReadAllText("sent.txt"));

                program.Do(() => program.Control<Button>("stopButton").PerformClick());
                program.WaitForLog("Task canceled");
                Assert.True(program.On(() => program.Control<Button>("startButton").Enabled));
                // Binding a new listener to the same port fails with an exception if the stopped
                // receive still held it.
                var again = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, int.Parse(address.Split(':')[1]));
                again.Start();
                again.Stop();
            }
            finally {
                Directory.SetCurrentDirectory(oldDir);
                Directory.Delete(dir, true);
                File.Delete(Path.Combine(Path.GetTempPath(), "sent.txt"));
            }
        }

        [Fact]
        public void TheModeSwitchNamesTheCounter() {
            program.Do(() => program.Control<RadioButton>("sendRB").Checked = true);
            // Choosing send names the counter "Sent:", and choosing receive names it "Received:".
            Assert.Equal("Sent:", program.On(() => program.Control<Label>("stateL").Text));
            program.Do(() => program.Control<RadioButton>("receiveRB").Checked = true);
            Assert.Equal("Received:", program.On(() => program.Control<Label>("stateL").Text));
        }
    }
}
