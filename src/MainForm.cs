/*
 * Hosts the transfer window. The Start button builds a sender (Client) or receiver (Server) from
 * the address box and checkbox, runs it as a task, and routes its progress tuples into the log
 * box, label and bar. The Stop button cancels the current token source. A continuation on the UI
 * thread logs the outcome and restores the controls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Transmitter {
    public partial class MainForm : Form {
        public MainForm() {
            InitializeComponent();
        }

        /// <summary>
        /// The designer already checks receiveRB, so setting it again raises no CheckedChanged, and
        /// the label is set here directly.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e) {
            receiveRB.Checked = true;
            this.stateL.Text = "Received:";
        }

        /// <summary>
        /// Every line is also written to the log file. The box is emptied once it holds 500 lines,
        /// and the caret moves to the end so the newest line stays visible. Callers must be on the
        /// UI thread.
        /// </summary>
        public void LogToTB(string str) {
            Debug.Log(str);

            if (logTB.Lines.Length >= 500) {
                logTB.Text = "";
            }
            logTB.Text += str.Trim() + Environment.NewLine;
            logTB.SelectionStart = logTB.Text.Length;
            logTB.ScrollToCaret();
        }

        private void startButton_Click(object sender, EventArgs e) {
            // Progress captures the UI synchronization context here, so the callback runs on the
            // UI thread even though the transfer reports from a worker. An Item3 of -1 leaves the
            // bar unchanged.
            var progress = new Progress<Tuple<string, string, int>>(t => {
                if (!string.IsNullOrWhiteSpace(t.Item1)) {
                    LogToTB(t.Item1);
                }

                if (!string.IsNullOrWhiteSpace(t.Item2)) {
                    progressL.Text = t.Item2;
                }

                if (t.Item3 != -1) {
                    progressPB.Value = t.Item3;
                }
            });

            // A new source is created on each click, and Stop cancels only the most recent one.
            cts = new CancellationTokenSource();

            if (sendRB.Checked) {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "All files|*.*";
                ofd.Multiselect = true;

                if (ofd.ShowDialog() != DialogResult.OK || !ofd.CheckFileExists || ofd.FileNames == null || ofd.FileNames.Length == 0) {
                    return;
                }

                try {
                    // The constructor checks the address synchronously, so a malformed address
                    // reaches the catch below before the button is disabled.
                    Client client = new Client(addressTB.Text, ofd.FileNames, checkCRC.Checked, progress);
                    startButton.Enabled = false;

                    mainTask = client.StartAsync(cts.Token);
                    // Canceled is tested first because a cancelled task carries no Exception. The
                    // continuation is scheduled on the UI thread so it can touch the controls.
                    mainTask.ContinueWith(t => {
                        if (t.IsCanceled) {
                            LogToTB("Task canceled");
                        }
                        else if (t.Exception != null) {
                            LogToTB("Error in task");
                        }
                        else {
                            LogToTB("Task completed successfully!");
                        }

                        startButton.Enabled = true;
                        progressPB.Value = 0;
                        progressL.Text = "";
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (Exception exc) {
                    LogToTB("Error: " + exc);
                    progressPB.Value = 0;
                    progressL.Text = "";
                    startButton.Enabled = true;
                }
            }
            else if (receiveRB.Checked) {
                try {
                    // Same flow as sending, with Server in place of Client and no file dialog.
                    Server server = new Server(addressTB.Text, checkCRC.Checked, progress);
                    startButton.Enabled = false;

                    mainTask = server.StartAsync(cts.Token);
                    mainTask.ContinueWith(t => {
                        if (t.IsCanceled) {
                            LogToTB("Task canceled");
                        }
                        else if (t.Exception != null) {
                            LogToTB("Error in task");
                        }
                        else {
                            LogToTB("Task completed successfully!");
                        }

                        startButton.Enabled = true;
                        progressPB.Value = 0;
                        progressL.Text = "";
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                catch (Exception exc) {
                    LogToTB("Error: " + exc);
                    progressPB.Value = 0;
                    progressL.Text = "";
                    startButton.Enabled = true;
                }
            }
        }

        private void stopButton_Click(object sender, EventArgs e) {
            if (cts != null) {
                cts.Cancel();
            }
        }

        private void sendRB_CheckedChanged(object sender, EventArgs e) {
            if (sendRB.Checked) {
                stateL.Text = "Sent:";
            }
        }

        private void receiveRB_CheckedChanged(object sender, EventArgs e) {
            if (receiveRB.Checked) {
                stateL.Text = "Received:";
            }
        }
    }
}
