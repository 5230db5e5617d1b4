/*
 * Receives files over TCP, one client at a time. For each client it reads a header carrying a file
 * count, then for each file a "name;size;hash" line. It streams exactly that many bytes into a
 * file under the current directory and answers each step with a signal code. Codes are the SIGNALS
 * integers sent as UTF-8 text. StartAsync runs Start on its own task, and Start and the send and
 * read helpers share the client, stream, file and stopwatch fields, which is why StartAsync
 * refuses a second run while one is still going.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Transmitter {
  class Server {
    /// <summary>
    /// Each report fills either Item1, a status line, or Item2, the "n from m" counter with Item3
    /// as a percent, and leaves the other string null.
    /// </summary>
    private IProgress<Tuple<string, string, int>> onProgressChanged;
    /// <summary>
    /// The size of the receive buffer, of the single read that takes a control message, and of the
    /// write chunks in WriteBytes.
    /// </summary>
    private const int BUFFER_MAX = 2048;
    private string ipAddress;
    private string port;
    private bool checkCRC;
    private IPEndPoint ipEndPoint;
    private NetworkStream netstream;
    private Stopwatch watch;
    private TcpClient client;
    private TcpListener listener;
    private FileStream fs;
    private Task mainTask;

    public Server(string address, bool checkCRC, IProgress<Tuple<string, string, int>> onProgressChanged)
    {
      watch = new Stopwatch();
      this.checkCRC = checkCRC;
      this.onProgressChanged = onProgressChanged;
      string[] ipAddressAndPort = null;

      if (address.StartsWith("http://")) {
        address = address.Substring(7);
      }

      ipAddressAndPort = address.Split(':');
      if (ipAddressAndPort.Length != 2) {
        throw new Exception("Wrong format of address " + address);
      }

      ipAddress = ipAddressAndPort[0];
      if (ipAddressAndPort[1].EndsWith("/")) {
        ipAddressAndPort[1] = ipAddressAndPort[1].TrimEnd('/');
      }

      port = ipAddressAndPort[1];

      if (String.IsNullOrWhiteSpace(ipAddress) ||
        String.IsNullOrWhiteSpace(port)) {
        throw new Exception("ip or port is empty!");
      }

      // IPAddress.Parse throws on a host name and Int32.Parse on non-numeric text, so only numeric
      // addresses pass.
      ipEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), Int32.Parse(port));
    }

    public Task StartAsync(CancellationToken token)
    {
      // A finished run, whether completed, faulted or cancelled, may be restarted on the same
      // fields.
      if (mainTask != null && mainTask.IsCompleted == false) {
        throw new Exception("Task is not completed yet");
      }

      // If the token is already cancelled, StartNew returns a cancelled task without running
      // Start.
      mainTask = Task.Factory.StartNew(() => { Start(token); }, token,
                TaskCreationOptions.LongRunning, TaskScheduler.Default);

      return mainTask;
    }

    private void Start(CancellationToken token)
    {
      string signal = null;

      try {
        listener = new TcpListener(ipEndPoint);
        listener.Start();
        // Stopping the listener ends a blocked AcceptTcpClient, so Stop also ends a waiting run.
        token.Register(listener.Stop);

        // Clients are served one after another until cancellation or an error outside the
        // per-connection catch.
        while (true) {
          onProgressChanged.Report(new Tuple<string, string, int>("In a waiting for incoming connection request...", null, 0));
          // Cancellation is checked between connections and between chunks; while waiting for a
          // connection, the stopped listener makes AcceptTcpClient throw.
          token.ThrowIfCancellationRequested();
          using (client = listener.AcceptTcpClient()) {
            using (netstream = client.GetStream()) {
              // An error here is reported, and the loop then goes back to accept the next client.
              try {
                onProgressChanged.Report(new Tuple<string, string, int>($"Incoming connection request from {client.Client.RemoteEndPoint}", null, 0));

                #region Getting count of files
                // With the enum values, Transfer is 2, so "2;3" announces three files; a null or
                // other code ends this connection.
                signal = ReadString();
                var firstSignal = GetSignalStarts(signal);
                if (firstSignal != SIGNALS.Transfer) {
                  throw new Exception("Network error (0)");
                }
                var signatureStrings = signal.Split(';');
                var fileCount = Int32.Parse(signatureStrings[1]);

                // Replies with the Receive code, "3".
                SendReceive();
                #endregion

                for (int i = 0; i < fileCount; ++i) {
                  #region Getting next file
                  // A header with fewer than three fields makes the indexing throw, which ends
                  // this connection; an empty hash field becomes null.
                  signal = ReadString();
                  signatureStrings = signal.Split(';');
                  var fileName = signatureStrings[0];
                  var fileSize = Int64.Parse(signatureStrings[1]);
                  var hash = String.IsNullOrWhiteSpace(signatureStrings[2]) ? null : signatureStrings[2];

                  var filePath = GetTargetPath(fileName);
                  // FileMode.Create overwrites a file that already exists with that name.
                  fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                  // Receive is sent only after the file opened, so a rejected name fails before
                  // any data is acknowledged.
                  SendReceive();

                  byte[] buffer = new byte[BUFFER_MAX];
                  int bytesRead = 0;
                  long totalBytesRead = 0;
                  onProgressChanged.Report(new Tuple<string, string, int>(null, $"{i + 1} from {fileCount}", 0));
                  watch.Restart();
                  // Size is checked before each Read, so a zero-size file reads nothing; a Read
                  // returning 0 means the peer closed early.
                  while (totalBytesRead < fileSize && (bytesRead = netstream.Read(buffer, 0, buffer.Length)) > 0) {
                    fs.Write(buffer, 0, bytesRead);
                    totalBytesRead += bytesRead;
                    // For example 1024 of 4096 bytes gives (int)(1024 * 0.0244140625) = 25.
                    onProgressChanged.Report(new Tuple<string, string, int>(null, $"{i + 1} from {fileCount}", (int)(totalBytesRead * (100.0 / fileSize))));
                    token.ThrowIfCancellationRequested();
                  }
                  watch.Stop();
                  fs.Close();
                  fs = null;

                  // The partial file stays on disk; after the Error reply, break skips the
                  // remaining files and the connection closes.
                  if (totalBytesRead != fileSize) {
                    onProgressChanged.Report(new Tuple<string, string, int>($"File [{fileName}] was not received.", null, 0));
                    SendError();
                    break;
                  }

                  // The hash is compared as text, so it matches only the uppercase hex without
                  // dashes that ComputeSHA1Hash returns.
                  if (checkCRC) {
                    if (String.IsNullOrWhiteSpace(hash)) {
                      onProgressChanged.Report(new Tuple<string, string, int>($"Unable to check sum of the file {fileName}", null, 0));
                      SendBadHash();
                    } else {
                      string computeHash;
                      try {
                        // Any error reading the saved file back counts as a hash that cannot be
                        // checked.
                        computeHash = Utilities.ComputeSHA1Hash(filePath);
                      } catch {
                        computeHash = null;
                      }
                      if (String.IsNullOrWhiteSpace(computeHash)) {
                        onProgressChanged.Report(new Tuple<string, string, int>($"Unable to check sum of the file [{fileName}]!", null, 0));
                        SendBadHash();
                      } else if (hash != computeHash) {
                        onProgressChanged.Report(new Tuple<string, string, int>($"Checksum of the file [{fileName}] does not match!", null, 0));
                        SendBadHash();
                      } else {
                        onProgressChanged.Report(new Tuple<string, string, int>($"Checksum of the file [{fileName}] matches!", null, 0));
                        SendSuccess();
                      }
                    }
                  } else {
                    onProgressChanged.Report(new Tuple<string, string, int>($"File [{fileName}] was received successfully for {GetElapsedTime()}.", null, 0));
                    SendSuccess();
                  }
                }
                #endregion
              } catch (Exception ex) {
                onProgressChanged.Report(new Tuple<string, string, int>($"Error:  {ex}", null, 0));
                // The file that the error left open is closed, so the same name can be received
                // again. A close that fails too, as on a full disk, leaves the loop running.
                if (fs != null) {
                  try {
                    fs.Close();
                  } catch {
                  }
                  fs = null;
                }
              }
            }
          }
        }
      } catch (Exception) when (token.IsCancellationRequested) {
        // The error of an AcceptTcpClient ended by Stop: the run ends as cancelled.
        throw new OperationCanceledException(token);
      } finally {
        // netstream and client still hold the last connection's objects after their using blocks
        // disposed them, so these calls close them again.
        if (netstream != null) {
          netstream.Close();
        }

        if (client != null) {
          client.Close();
        }

        if (listener != null) {
          listener.Stop();
        }

        if (fs != null) {
          fs.Close();
        }

        // Reset zeroes the elapsed time before the next run.
        if (watch != null) {
          watch.Reset();
        }
      }
    }

    /// <summary>
    /// Resolves fileName against the current directory and rejects anything outside it; "..\x.txt"
    /// throws, "sub\x.txt" passes. The added separator stops a sibling such as "C:\data2" from
    /// matching "C:\data". A rooted fileName replaces baseDir in Path.Combine and passes only if it
    /// lies inside.
    /// </summary>
    private static string GetTargetPath(string fileName)
    {
      var baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
      if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
        baseDir += Path.DirectorySeparatorChar;
      }
      var fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
      if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
        throw new Exception("Wrong file name " + fileName);
      }
      return fullPath;
    }

    private string GetElapsedTime()
    {
      if (watch == null)
        return null;

      // The last field shows hundredths of a second; for example 456 ms gives 45, and 999 ms 99.
      return String.Format("{0:00}:{1:00}:{2:00}.{3:00}"
                  , watch.Elapsed.Hours
                  , watch.Elapsed.Minutes
                  , watch.Elapsed.Seconds
                  , watch.Elapsed.Milliseconds / 10);
    }

    /// <summary>
    /// Repeats Read until count bytes are filled or the peer closes, reusing count for each Read's
    /// result. A return below count means the stream ended, and any exception returns 0, the same
    /// as an immediate close.
    /// </summary>
    private int ReadBytes(byte[] buffer, int count)
    {
      int bytesRead = 0;
      var needBytes = count;
      count = 0;
      try {
        do {
          bytesRead += count = netstream.Read(buffer, bytesRead, needBytes - bytesRead);
        } while (count > 0 && bytesRead < needBytes);
      } catch {
        bytesRead = 0;
      }
      return bytesRead;
    }

    /// <summary>
    /// Writes the first count bytes in BUFFER_MAX pieces; 5000 bytes go out as 2048, 2048 and 904.
    /// </summary>
    private void WriteBytes(byte[] buffer, int count)
    {
      var fullChunkCount = count / BUFFER_MAX;
      var lastChunkSize = count % BUFFER_MAX;
      int offset = 0;
      for (int i = 0; i < fullChunkCount; ++i) {
        netstream.Write(buffer, offset, BUFFER_MAX);
        offset += BUFFER_MAX;
      }

      if (lastChunkSize > 0) {
        netstream.Write(buffer, offset, lastChunkSize);
      }
    }

    /// <summary>
    /// Whatever one Read returns, up to 2048 bytes, is taken as one message. A closed stream or any
    /// read error gives null, which GetSignalStarts maps to null and Split turns into a
    /// NullReferenceException.
    /// </summary>
    private string ReadString()
    {
      string message = null;
      byte[] buffer = new byte[BUFFER_MAX];
      try {
        int messageLength = netstream.Read(buffer, 0, buffer.Length);
        if (messageLength != 0) {
          message = Encoding.UTF8.GetString(buffer, 0, messageLength);
        } else {
          message = null;
        }
      } catch {
        message = null;
      }

      return message;
    }
    private void WriteString(string message)
    {
      byte[] data = Encoding.UTF8.GetBytes(message);
      netstream.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Any encoding error, such as a null message, returns null instead of throwing.
    /// </summary>
    private byte[] GetBytesFromString(string message)
    {
      byte[] buffer = null;
      try {
        buffer = Encoding.UTF8.GetBytes(message);
      } catch {
        buffer = null;
      }
      return buffer;
    }

    /// <summary>
    /// Sends "0", or "0;name" when a name is given.
    /// </summary>
    private void SendSuccess(string fileName = null)
    {
      string data = ((int)SIGNALS.Success).ToString();
      if (!string.IsNullOrEmpty(fileName))
        data += ";" + fileName;
      byte[] buffer = Encoding.UTF8.GetBytes(data);
      netstream.Write(buffer, 0, buffer.Length);
    }

    private void SendError()
    {
      string data = ((int)SIGNALS.Error).ToString();
      byte[] buffer = Encoding.UTF8.GetBytes(data);
      netstream.Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Sends "2;count", or just "2" when the count is blank.
    /// </summary>
    private void SendTransfer(string fileCount)
    {
      string data = ((int)SIGNALS.Transfer).ToString();
      if (!String.IsNullOrWhiteSpace(fileCount))
        data += ";" + fileCount;
      byte[] buffer = Encoding.UTF8.GetBytes(data);
      netstream.Write(buffer, 0, buffer.Length);
    }

    private void SendReceive()
    {
      string data = ((int)SIGNALS.Receive).ToString();
      byte[] buffer = Encoding.UTF8.GetBytes(data);
      netstream.Write(buffer, 0, buffer.Length);
    }

    private void SendBadHash()
    {
      string data = ((int)SIGNALS.BadHash).ToString();
      byte[] buffer = Encoding.UTF8.GetBytes(data);
      netstream.Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Matches the whole message, so "2;3" gives null here, while GetSignalStarts gives Transfer.
    /// </summary>
    private SIGNALS? GetSignal(string message)
    {
      if (String.IsNullOrWhiteSpace(message)) {
        return null;
      }

      if (message == SignalToString(SIGNALS.Success)) {
        return SIGNALS.Success;
      }

      if (message == SignalToString(SIGNALS.Error)) {
        return SIGNALS.Error;
      }

      if (message == SignalToString(SIGNALS.Receive)) {
        return SIGNALS.Receive;
      }

      if (message == SignalToString(SIGNALS.Transfer)) {
        return SIGNALS.Transfer;
      }

      if (message == SignalToString(SIGNALS.BadHash)) {
        return SIGNALS.BadHash;
      }

      return null;
    }

    /// <summary>
    /// Only the Success and Transfer prefixes are tested, Success first.
    /// </summary>
    private SIGNALS? GetSignalStarts(string message)
    {
      if (String.IsNullOrWhiteSpace(message)) {
        return null;
      }

      if (message.StartsWith(SignalToString(SIGNALS.Success))) {
        return SIGNALS.Success;
      }

      if (message.StartsWith(SignalToString(SIGNALS.Transfer))) {
        return SIGNALS.Transfer;
      }

      return null;
    }

    /// <summary>
    /// The wire codes are these positions: Success 0, Error 1, Transfer 2, Receive 3, BadHash 4, so
    /// reordering members changes the protocol.
    /// </summary>
    private enum SIGNALS { Success, Error, Transfer, Receive, BadHash };

    private string SignalToString(SIGNALS signal)
    {
      return ((int)signal).ToString();
    }
  }
}
