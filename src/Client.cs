/*
 * Sends one or more files over TCP to a receiver through a request/reply exchange of single-digit
 * signals. The constructor parses "ip:port" into an IPv4 endpoint. StartAsync runs Start on a
 * long-running task, which connects, announces the file count, and then for each file sends a
 * "name;size;hash" header, streams the bytes in 2048-byte chunks and waits for a result signal.
 * Status lines, progress and per-file timing reach the caller through the IProgress tuple. The
 * socket, stream, current file and stopwatch are instance fields shared by Start and the helpers,
 * so one instance runs one transfer at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Transmitter {
    /// <summary>
    /// Sender side of the transfer. All messages are UTF-8 text written straight to the socket with
    /// no framing. Every reply of the receiver is a one-character signal, so ReadString reads one
    /// character, even when two replies arrive together.
    /// </summary>
    class Client {
        /// <summary>
        /// Each signal travels as the decimal text of its underlying value, from Success "0" to
        /// BadHash "4", so reordering or inserting members changes the wire protocol.
        /// </summary>
        enum SIGNALS {
            Success,
            Error,
            Transfer,
            Receive,
            BadHash
        }

        /// <summary>
        /// Item1 is a line for the log, Item2 the progress label text and Item3 the bar percentage;
        /// the form skips null or blank strings.
        /// </summary>
        private IProgress<Tuple<string, string, int>> onProgressChanged;

        private const int BUFFER_MAX = 2048;

        string ipAddress;
        string port;
        bool checkCRC;
        IPEndPoint ipEndPoint;
        string[] filePaths;
        NetworkStream netstream;
        Stopwatch watch;
        TcpClient client;
        FileStream fs;

        private Task mainTask;

        public Client(string address, string[] filePaths, bool checkCRC, IProgress<Tuple<string, string, int>> onProgressChanged) {
            this.watch = new Stopwatch();
            this.checkCRC = checkCRC;
            this.onProgressChanged = onProgressChanged;

            if (filePaths == null || filePaths.Length == 0) {
                throw new Exception("Wrong number of file paths!");
            }
            this.filePaths = filePaths;

            string[] arr = null;

            if (address.StartsWith("http://")) {
                address = address.Substring(7);
            }

            arr = address.Split(new char[] { ':' });

            if (arr.Length != 2) {
                throw new Exception("Wrong format of address " + address);
            }

            ipAddress = arr[0];

            if (arr[1].EndsWith("/")) {
                arr[1] = arr[1].TrimEnd(new char[] { '/' });
            }

            port = arr[1];

            if (string.IsNullOrWhiteSpace(ipAddress) || string.IsNullOrWhiteSpace(port)) {
                throw new Exception("ip or port is empty!");
            }

            ipEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), int.Parse(port));
        }

        /// <summary>
        /// Throws while an earlier transfer is still running, because Start reuses the instance
        /// fields. LongRunning gives the blocking socket work its own thread. If the token is
        /// already cancelled, the task ends Canceled without running Start.
        /// </summary>
        public Task StartAsync(CancellationToken token) {
            if (this.mainTask != null && !this.mainTask.IsCompleted) {
                throw new Exception("Task is not completed yet");
            }

            this.mainTask = Task.Factory.StartNew(() => this.Start(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            return mainTask;
        }

        private void Start(CancellationToken token) {
            string message = null;

            try {
                client = new TcpClient(AddressFamily.InterNetwork);
                client.Connect(ipEndPoint);

                netstream = client.GetStream();

                onProgressChanged.Report(Tuple.Create("Connected to server successfully!", (string) null, 0));

                int fileCount = filePaths.Length;
                // Opens the session with the Transfer signal and the count, e.g. "2;3" for three
                // files, and then expects a lone Receive ("3").
                SendTransfer(fileCount.ToString());

                message = ReadString();
                if (string.IsNullOrWhiteSpace(message) || GetSignal(message) != SIGNALS.Receive) {
                    throw new Exception("Network error (0)");
                }

                for (int i = 0; i < filePaths.Length; i++) {
                    string filePath = filePaths[i];
                    string fileName = Path.GetFileName(filePath);
                    fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    string size = fs.Length.ToString();
                    string hash = null;
                    // If hashing fails, the exception is swallowed and the header goes out with an
                    // empty hash field.
                    if (checkCRC) {
                        try {
                            hash = Utilities.ComputeSHA1Hash(filePath);
                        }
                        catch {
                            hash = null;
                        }
                    }

                    // Formatting of first message with details
                    WriteString(string.Format("{0};{1};{2}", fileName, size, hash));

                    // A null hash formats as an empty field, e.g. "a.txt;5000;". The receiver must
                    // answer Receive to that header before any bytes are streamed.
                    message = ReadString();
                    if (GetSignal(message) != SIGNALS.Receive) {
                        throw new Exception("Network error (1)");
                    }

                    long count = 0, sentBytes = 0;
                    byte[] buffer = new byte[BUFFER_MAX];

                    // Progress bar Headline
                    onProgressChanged.Report(Tuple.Create((string)null, string.Format("{0} from {1}", i + 1, filePaths.Length), 0));

                    watch.Restart();
                    // Percentage example: for a 5000-byte file, chunks of 2048, 2048 and 904 give
                    // 40, 81 and 100 after truncation. An empty file skips the loop, so no
                    // division by zero happens.
                    while (fs.Position < fs.Length) {
                        sentBytes += count = fs.Read(buffer, 0, buffer.Length);
                        netstream.Write(buffer, 0, (int)count);

                        // Progress bar Value
                        onProgressChanged.Report(
                            Tuple.Create(
                                (string)null,
                                string.Format("{0} from {1}", i + 1, filePaths.Length), (int)(sentBytes * (100.0 / fs.Length))
                            )
                        );
                        // Cancellation is checked after each chunk. The exception carries the
                        // task's token, so the task ends Canceled rather than Faulted, and the
                        // finally block still closes the connection.
                        token.ThrowIfCancellationRequested();
                    }
                    watch.Stop();
                    fs.Close();
                    // Cleared so the finally block does not close the same stream a second time.
                    fs = null;

                    // BadHash is only reported, and the loop moves on to the next file. Any reply
                    // other than Success or BadHash throws and faults the task.
                    message = ReadString();
                    if (GetSignal(message) != SIGNALS.Success) {
                        if (GetSignal(message) == SIGNALS.BadHash) {
                            onProgressChanged.Report(Tuple.Create("Checksum of the file [" + fileName + "] does not match!", (string)null, 0));
                        } else {
                            throw new Exception("Network error (2)");
                        }
                    } else {
                        string sucMess = string.Format("File [{0}] was sent successfully for {1}.", fileName, GetElapsedTime());
                        onProgressChanged.Report(Tuple.Create(sucMess, (string)null, 0));
                    }
                }
            }
            finally {
                // Runs on every exit path, including cancellation and the Network error
                // exceptions, so the socket and any open file are released.
                if (fs != null) {
                    fs.Close();
                }
                if (client != null) {
                    client.Close();
                }
                if (netstream != null) {
                    netstream.Close();
                }
                if (watch != null) {
                    watch.Reset();
                }
            }
        }

        /// <summary>
        /// Uses the Hours, Minutes and Seconds components, so 1 h 2 min 3.456 s prints
        /// "01:02:03.45" and whole days are not shown.
        /// </summary>
        private string GetElapsedTime() {
            if (watch == null) {
                return null;
            }
            // The last field is hundredths of a second. For example, 345 ms gives 345/10 = 34, and
            // 999 ms gives 99.
            return String.Format("{0:00}:{1:00}:{2:00}.{3:00}", watch.Elapsed.Hours, watch.Elapsed.Minutes, watch.Elapsed.Seconds, watch.Elapsed.Milliseconds / 10);
        }

        /// <summary>
        /// Loops until count bytes have arrived or Read returns 0 at end of stream; for count 10
        /// filled by reads of 4 and 6, it returns 10. Any exception returns 0, even if some bytes
        /// were already read.
        /// </summary>
        private int ReadBytes(byte[] buffer, int count) {
            int receivedByte = 0;
            int needBytes = count;
            int x = 0;
            try {
                do {
                    receivedByte += x = netstream.Read(buffer, receivedByte, needBytes - receivedByte);
                } while (x > 0 && receivedByte < needBytes);
            }
            catch {
                receivedByte = 0;
            }
            return receivedByte;
        }

        /// <summary>
        /// Writes in BUFFER_MAX slices: a count of 5000 gives two 2048-byte writes at offsets 0 and
        /// 2048, then 904 bytes at 4096.
        /// </summary>
        private void WriteBytes(byte[] buffer, int count) {
            int iterations = count / BUFFER_MAX;
            int ostatok = count % BUFFER_MAX;

            int offset = 0;

            for (int i = 0; i < iterations; i++, offset += BUFFER_MAX) {
                netstream.Write(buffer, offset, BUFFER_MAX);
            }

            if (ostatok > 0) {
                netstream.Write(buffer, offset, ostatok);
            }
        }

        /// <summary>
        /// Reads one signal character. Returns null on a closed connection or a socket error.
        /// Callers treat null as an unrecognised signal.
        /// </summary>
        private string ReadString() {
            string message = null;
            byte[] buffer = new byte[BUFFER_MAX];
            try {
                // One byte is enough because every signal is a single ASCII digit, and UTF-8
                // encodes that in one byte.
                int count = netstream.Read(buffer, 0, 1);
                if (count != 0) {
                    message = Encoding.UTF8.GetString(buffer, 0, count);
                }
                else {
                    message = null;
                }
            }
            catch {
                message = null;
            }
            return message;
        }

        /// <summary>
        /// No length prefix or terminator is added, so the two sides can tell messages apart only
        /// by keeping the request/reply order.
        /// </summary>
        private void WriteString(string message) {
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            netstream.Write(buffer, 0, buffer.Length);
        }

        private byte[] GetBytesFromString(string message) {
            byte[] buffer = null;
            try {
                buffer = Encoding.UTF8.GetBytes(message);
            }
            catch {
                buffer = null;
            }
            return buffer;
        }

        /// <summary>
        /// Sends "0" alone, or "0;name" when a file name is given.
        /// </summary>
        private void SendSuccess(string fileName = null) {
            string message = ((int)SIGNALS.Success).ToString();
            if (!string.IsNullOrEmpty(fileName)) {
                message += ";" + fileName;
            }

            byte[] buffer = Encoding.UTF8.GetBytes(message);
            netstream.Write(buffer, 0, buffer.Length);
        }

        private void SendError() {
            string message = ((int)SIGNALS.Error).ToString();
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            netstream.Write(buffer, 0, buffer.Length);
        }

        private void SendTransfer(string fileCount) {
            string message = ((int)SIGNALS.Transfer).ToString();
            if (!string.IsNullOrWhiteSpace(fileCount)) {
                message += ";" + fileCount;
            }

            byte[] buffer = Encoding.UTF8.GetBytes(message);
            netstream.Write(buffer, 0, buffer.Length);
        }

        private void SendReceive() {
            string message = ((int)SIGNALS.Receive).ToString();
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            netstream.Write(buffer, 0, buffer.Length);
        }

        private void SendBadHash() {
            string message = ((int)SIGNALS.BadHash).ToString();
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            netstream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Compares the whole text with each signal's digit. Anything else, including null or
        /// "2;3", yields null, and in Start a null never equals the expected signal, so the caller
        /// throws.
        /// </summary>
        private SIGNALS? GetSignal(string message) {
            if (string.IsNullOrWhiteSpace(message)) {
                return null;
            }
            if (message == SignalToString(SIGNALS.Success)) {
                return SIGNALS.Success;
            }
            else if (message == SignalToString(SIGNALS.Error)) {
                return SIGNALS.Error;
            }
            else if (message == SignalToString(SIGNALS.Receive)) {
                return SIGNALS.Receive;
            }
            else if (message == SignalToString(SIGNALS.Transfer)) {
                return SIGNALS.Transfer;
            }
            else if (message == SignalToString(SIGNALS.BadHash)) {
                return SIGNALS.BadHash;
            }
            return null;
        }

        /// <summary>
        /// Matches by prefix, so "2;3" yields Transfer; only Success and Transfer are recognised.
        /// </summary>
        private SIGNALS? GetSignalStarts(string message) {
            if (string.IsNullOrWhiteSpace(message)) {
                return null;
            }
            if (message.StartsWith(SignalToString(SIGNALS.Success))) {
                return SIGNALS.Success;
            }
            else if (message.StartsWith(SignalToString(SIGNALS.Transfer))) {
                return SIGNALS.Transfer;
            }
            return null;
        }

        private string SignalToString(SIGNALS signal) {
            return ((int)signal).ToString();
        }
    }
}
