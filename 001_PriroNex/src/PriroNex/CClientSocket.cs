/*
 * Runs one TCP client connection and turns the incoming byte stream into CRLF-terminated text
 * messages. SetParameters must run before Connect or BeginConnect. Once connected, WaitForData and
 * OnDataReceived keep one receive pending at a time. Each chunk is decoded with the system ANSI
 * code page, joined to any partial line left from the previous chunk, and handed to
 * ReceiveDataInternet, which sends each message either to DataElab or to the Message event.
 * Outgoing text goes through SendText as UTF-8; SendUserText and SendUserRequest prefix the name
 * stored by SetUser. In several failure and disconnect paths mainSocket is swapped for a freshly
 * configured, unconnected socket, and the Closing flag set by Disconnect stops the receive loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;     // Required for all Socket communications
using System.Net.Sockets;     // Required for all Socket communications
using System.Runtime.InteropServices;
using System.Diagnostics;
using PriroNex.Controls;

namespace PriroNex
{
    /// <summary>
    ///  CClientSocket
    /// </summary>
    public class CClientSocket
    {
        /// <summary>
        /// Returns the Windows ANSI code page number, which CreateDefaultEncoding turns into the
        /// decoder for received bytes; the call exists only on Windows.
        /// </summary>
        [DllImport("Kernel32.dll")]
        internal static extern int GetACP();

        /// <summary>
        /// In ErrorDelegate the socket argument is null in most catch paths, and the code is the
        /// socket error code, or 0 when the error was not a SocketException.
        /// </summary>
        public delegate void ConnectionDelegate(Socket soc);
        public delegate void DataReceivedDelegate(string textReceived);
        public delegate void DisconnectionDelegate();
        public delegate void ErrorDelegate(String ErroMessage, Socket soc, int ErroCode);

        /// <summary>
        /// OnConnect is raised only after the first BeginReceive has been posted, so a handler can
        /// already be racing with incoming data.
        /// </summary>
        public event CClientSocket.ConnectionDelegate OnConnect;
        public event CClientSocket.DisconnectionDelegate OnDisconnect;
        /// <summary>
        /// OnWrite fires only when Send accepted every byte; mTextSent is filled only when OnWrite
        /// has a subscriber.
        /// </summary>
        public event CClientSocket.ConnectionDelegate OnWrite;
        public event CClientSocket.ErrorDelegate OnError;
        public event CClientSocket.ConnectionDelegate OnSendFile;

        /// <summary>
        /// Created once, on the first WaitForData call, and reused for every later BeginReceive, so
        /// every receive completes in OnDataReceived.
        /// </summary>
        private AsyncCallback WorkerCallBack;
        /// <summary>
        /// Several paths replace this instance with a new unconnected socket, so a Socket reference
        /// handed out through an event can stop being the live one.
        /// </summary>
        private Socket mainSocket;
        /// <summary>
        /// Null until SetParameters succeeds; Connect then passes null to Socket.Connect, whose
        /// ArgumentNullException is caught as ArgumentException and turned into a false return.
        /// </summary>
        private System.Net.IPEndPoint serverEndPoint;
        /// <summary>
        /// The port of connection
        /// </summary>
        private int mPort;
        /// <summary>
        /// The Connection Data Buffer
        /// </summary>
        private byte[] dataBuffer = new byte[8192];
        /// <summary>
        /// The Array of DataReceived
        /// </summary>
        private byte[] mBytesReceived;
        /// <summary>
        /// The String of Text Received
        /// </summary>
        private string mTextReceived = "";
        /// <summary>
        /// The String of Text Sent
        /// </summary>
        private string mTextSent = "";
        /// <summary>
        /// The Remote Address of Connected Station
        /// </summary>
        private string mRemoteAddress = "";
        /// <summary>
        /// The Remote Host of Connected Station
        /// </summary>
        private string mRemoteHost = "";
        /// <summary>
        /// The Variable to Store the Last Error Message
        /// </summary>
        private string mErrorMessage = "";
        /// <summary>
        /// general
        /// </summary>
        private string _user = string.Empty;
        /// <summary>
        /// Splits the payload after the first ':' into the field list passed to DataElab.ElabData.
        /// </summary>
        private const string SEPARATOR_CHAR = "#$#";
        private object? lockObject = new object();
        /// <summary>
        /// Holds the trailing unterminated line from the previous chunk; OnDataReceived prepends it
        /// and ReceiveDataInternet replaces or clears it on every call.
        /// </summary>
        private string oldText = string.Empty;
        private DataElab dataElab = new DataElab();
        /// <summary>
        /// Used only to decode received bytes; SendText encodes with UTF-8, so non-ASCII text is
        /// encoded differently in each direction.
        /// </summary>
        private Encoding encoding;
        /// <summary>
        /// Set by Disconnect and cleared by Connect and BeginConnect; while it is true,
        /// OnDataReceived returns without posting another receive, which ends the loop.
        /// </summary>
        public bool Closing = false;

        /// <summary>
        /// Raised through OnMessage for each plain text line whose payload starts with a printable
        /// character.
        /// </summary>
        public event MessageHandler? Message;
        public delegate void MessageHandler(object sender, MessageEventArgs e);

        /// <summary>
        /// The Last Error Message; Empty if no Error
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return mErrorMessage;
            }
        }
        /// <summary>
        /// The Port of Connection
        /// </summary>
        public int Port
        {
            get
            {
                return this.mPort;
            }
        }
        /// <summary>
        /// Get Data Received to Bytes Array. Return null if no received data.
        /// </summary>
        public byte[]? ReceivedBytes
        {
            get
            {
                // Read-once: the caller gets the last chunk and the field is cleared, so a second
                // read returns null until the next chunk arrives. An unread chunk is overwritten
                // by the next one.
                byte[]? b = null;
                if (mBytesReceived != null)
                {
                    b = mBytesReceived;
                    mBytesReceived = null;
                }
                return b;
            }
        }
        /// <summary>
        /// Read the Text Data Received. Return empty string if no received data.
        /// </summary>
        public string ReceivedText
        {
            get
            {
                // Read-once as well; the text includes any partial line carried over in oldText,
                // so a line can show up in two consecutive reads.
                string b = mTextReceived;
                mTextReceived = "";
                return b;
            }
        }
        /// <summary>
        /// Read the last Text Data sent. Return empty string if no was sent data.
        /// </summary>
        public string WriteText
        {
            get
            {
                // Empty unless a send completed while OnWrite had a subscriber; reading it clears
                // it.
                string b = mTextSent;
                mTextSent = "";
                return b;
            }
        }
        /// <summary>
        /// The IP String of Remote Connected Station. Return empty string if not connected.
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                // mRemoteAddress is set by SetParameters and is exposed only while the socket
                // reports a connection.
                if (mainSocket.Connected)
                {
                    return mRemoteAddress;
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// The Host Name of Remote Connected Station. Return empty string if not connected.
        /// </summary>
        public string RemoteHost
        {
            get
            {
                // Every read while connected performs a blocking reverse DNS lookup of the stored
                // address, and nothing here catches a lookup failure.
                if (mainSocket.Connected)
                {
                    System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(mRemoteAddress);
                    mRemoteHost = host.HostName;
                    return mRemoteHost;
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// The Actual State of the Connection
        /// </summary>
        public bool Connected
        {
            get
            {
                // Socket.Connected reflects the state as of the last socket operation, not a live
                // probe of the peer.
                return mainSocket.Connected;
            }
        }

        /// <summary>
        /// The Constructor
        /// </summary>
        public CClientSocket()
        {
            // The same five options (DontFragment, NoDelay, KeepAlive, Debug, a one-second
            // SendTimeout) are reapplied wherever mainSocket is recreated, so an option change
            // must be repeated in each of those places.
            mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            mainSocket.DontFragment = true;
            mainSocket.NoDelay = true;
            mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
            // In milliseconds: a blocking Send in SendText or SendData that cannot finish within
            // one second throws a SocketException, which is reported through OnError.
            mainSocket.SendTimeout = 1000;
            encoding = CreateDefaultEncoding();
        }

        private static Encoding CreateDefaultEncoding()
        {
            return Encoding.GetEncoding(GetACP());
        }
        /// <summary>
        /// This Sub must initialize the parameters for socket connections
        /// </summary>
        /// <param name="IP">Remote IP Address</param>
        /// <param name="port">Remote Communication Port</param>
        public void SetParameters(string IP, int port)
        {
            // IPAddress.Parse accepts only a literal address, so a host name raises
            // FormatException, which is reported through OnError with a null socket and code 0.
            // mPort is already updated by then, while serverEndPoint keeps its previous value.
            try
            {
                mPort = port;
                System.Net.IPAddress remoteAddress = System.Net.IPAddress.Parse(IP);
                // Stores the parsed address in its normalized text form, which RemoteAddress and
                // RemoteHost use later.
                mRemoteAddress = remoteAddress.ToString();
                serverEndPoint = new System.Net.IPEndPoint(remoteAddress, port);
            }
            catch (Exception e)
            {
                if (this.OnError != null)
                {
                    this.OnError(e.Message, null, 0);
                }
            }
        }
        /// <summary>
        /// Function to Connect
        /// </summary>
        /// <returns>Returns True if Connection is Successful or False if Connection Failed</returns>
        public bool Connect()
        {
            try
            {
                // Cleared first so a receive loop started after an earlier Disconnect processes
                // data again.
                Closing = false;

                // Blocks until the connection is made or fails; errors land in ErrorMessage, not
                // in OnError, unlike BeginConnect.
                mainSocket.Connect(serverEndPoint);

                if (mainSocket.Connected)
                {
                    // The receive is posted before OnConnect is raised, so OnDataReceived may run
                    // on a pool thread while OnConnect handlers are still executing.
                    WaitForData(mainSocket);

                    if (this.OnConnect != null)
                        this.OnConnect(this.mainSocket);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (ArgumentException are)
            {
                // ErrorMessage is never cleared on success, so it can still hold the text of an
                // older failure.
                mErrorMessage = are.Message;
                return false;
            }
            catch (InvalidOperationException ioe)
            {
                mErrorMessage = ioe.Message;
                return false;
            }
            catch (SocketException se)
            {
                mErrorMessage = se.Message;
                return false;
            }
        }
        /// <summary>
        /// Function to Connect Asynchronously
        /// </summary>
        /// <returns>Returns True if Connection is Successful or False if Connection Failed</returns>
        public bool BeginConnect()
        {
            try
            {
                Closing = false;

                // ConfirmConnect runs on a pool thread when the attempt completes, finishes the
                // connect and starts receiving there.
                IAsyncResult handler = mainSocket.BeginConnect(serverEndPoint, new AsyncCallback(ConfirmConnect), null);
                // Waits at most 2000 ms. On timeout the socket is closed and replaced by a fresh
                // unconnected one, so a later call starts clean, and false is returned. Errors
                // while closing are ignored.
                if (!handler.AsyncWaitHandle.WaitOne(2000))
                {
                    try
                    {
                        mainSocket.Close();
                        mainSocket.Dispose();
                        mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        mainSocket.NoDelay = true; 
                        mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                        mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                        mainSocket.DontFragment = true;
                        mainSocket.SendTimeout = 1000;
                    }
                    catch (SocketException)
                    {
                    }
                    catch (System.ObjectDisposedException)
                    {
                    }
                    return false;
                }

                // Reads the state once the wait handle has signalled; ConfirmConnect runs
                // separately, so a true result does not mean OnConnect has already fired.
                return mainSocket.Connected;
            }
            catch (ArgumentException are)
            {
                // Argument errors, such as a missing endpoint, are reported with a null socket and
                // leave the socket in place.
                if (this.OnError != null)
                {
                    this.OnError(are.Message, null, 0);
                }
                return false;
            }
            catch (InvalidOperationException ioe)
            {
                if (this.OnError != null)
                {
                    this.OnError(ioe.Message, null, 0);
                }
                // Teardown can throw on a socket that never connected, so errors are swallowed and
                // a fresh socket is built regardless.
                try
                {
                    mainSocket.Shutdown(SocketShutdown.Both);
                    mainSocket.Disconnect(false);
                    mainSocket.Close();
                    mainSocket.Dispose();
                }
                catch
                { }
                mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                mainSocket.NoDelay = true;
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                mainSocket.DontFragment = true;
                mainSocket.SendTimeout = 1000;
                return false;
            }
            catch (SocketException se)
            {
                if (this.OnError != null)
                {
                    // The failing socket and its error code are reported before that socket is
                    // discarded and replaced.
                    this.OnError(se.Message, mainSocket, se.ErrorCode);
                }
                try
                {
                    mainSocket.Shutdown(SocketShutdown.Both);
                    mainSocket.Disconnect(false);
                    mainSocket.Close();
                    mainSocket.Dispose();
                }
                catch
                { }
                mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                mainSocket.NoDelay = true;
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                mainSocket.SendTimeout = 1000;
                mainSocket.DontFragment = true;
                return false;
            }

            /*
             * We put the connection attempt on pending using BeginConnect
             * with ConfirmConnect being the callback function
             * 
             * Just to be on the safe side we hold the socket reference internally with mainSocket
             * 
             * We also pass on the socket handler and the associated data with it that will be used
             * by the callback function - ConfirmConnect
             */
        }
        /// <summary>
        /// This is the Callback Function that Confirm the Connection Alert the External Events 
        /// </summary>
        /// <param name="asyn"></param>
        private void ConfirmConnect(System.IAsyncResult asyn)
        {
            /*
             * Here we confirm the connection. Two cases can happen now:
             * 
             * 1. We connected a valid the client successfully (Best case scenario)
             * 2. No one answered to the client (A lot of testing can cause this. Thus we handle them separately)
             * 
             */
            try
            {
                // Completes the pending connect and rethrows any connection failure here, on the
                // callback thread.
                mainSocket.EndConnect(asyn);

                if (mainSocket.Connected)
                {
                    // Same order as in Connect: the receive is posted before OnConnect is raised.
                    WaitForData(mainSocket);


                    if (this.OnConnect != null)
                        this.OnConnect(mainSocket);
                }

            }
            catch (System.ObjectDisposedException err)
            {
                // The socket was disposed before the attempt completed; this is reported and the
                // socket is not replaced.
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
            }
            catch (SocketException err)
            {
                // A refused or unreachable connect is reported, then the socket is torn down and
                // rebuilt so BeginConnect can be retried.
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                try
                {
                    mainSocket.Shutdown(SocketShutdown.Both);
                    mainSocket.Disconnect(false);
                    mainSocket.Close();
                    mainSocket.Dispose();
                }
                catch { }
                mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                mainSocket.NoDelay = true;
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                mainSocket.DontFragment = true;
                mainSocket.SendTimeout = 1000;
            }
            catch (Exception exc)
            {
                // Any other exception goes only to trace output, and only its inner exception is
                // written; no event fires.
                Trace.WriteLine(exc.InnerException);
            }

        }
        /// <summary>
        /// This Callback Function Confirm the Remote Disconnection and Alert the External Events
        /// </summary>
        /// <param name="asyn"></param>
        private void ConfirmDisconnect(System.IAsyncResult asyn)
        {
            /*
             * Here we confirm the disconnection. Two cases can happen now:
             * 
             * 1. We disconnected a valid the client successfully (Best case scenario)
             * 2. We have a problem to disconnect
             * 
             */
            try
            {
                // Finishes the disconnect that Disconnect started, then disposes and replaces the
                // socket so a later connect runs on a fresh instance.
                mainSocket.EndDisconnect(asyn);
                mainSocket.Close();
                mainSocket.Dispose();
                mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                mainSocket.NoDelay = true;
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                mainSocket.SendTimeout = 1000;
                mainSocket.DontFragment = true;
                // OnDisconnect runs only after the replacement, so handlers see Connected as
                // false.
                if (this.OnDisconnect != null)
                    this.OnDisconnect();
            }
            catch (System.ObjectDisposedException err)
            {
                // On failure the error is reported and the socket is left as it is, without
                // raising OnDisconnect.
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
            }
            catch (SocketException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
            }
        }
        /// <summary>
        /// This Sub Prepare The Data Receive BeginReceive
        /// </summary>
        /// <param name="soc"></param>
        private void WaitForData(System.Net.Sockets.Socket soc)
        {
            try
            {
                // Keeps one delegate instance, so repeated calls do not allocate a new callback
                // each time.
                if (WorkerCallBack == null)
                {
                    WorkerCallBack = new AsyncCallback(OnDataReceived);
                }
                // One receive is outstanding at a time into the shared 8192-byte buffer;
                // OnDataReceived posts the next only after decoding, so the buffer is never
                // refilled while it is being read.
                soc.BeginReceive(dataBuffer, 0, dataBuffer.Length, SocketFlags.None, WorkerCallBack, null);
            }
            catch (SocketException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, soc, err.ErrorCode);
                }
            }
        }
        /// <summary>
        /// This Callback Function Accept the Data from BeginReceive
        /// </summary>
        /// <param name="asyn"></param>
        private void OnDataReceived(IAsyncResult asyn)
        {
            // Returns before EndReceive and without posting a new receive, so after Disconnect the
            // loop ends silently.
            if (Closing)
                return;
            try
            {

                // Returns the number of bytes placed in dataBuffer; 0 means the peer closed the
                // connection in an orderly way.
                int BytesReceived = mainSocket.EndReceive(asyn);
                if (BytesReceived < 1)
                {
                    // The closed socket is replaced with a fresh one. A new socket always reports
                    // not connected, so the check below passes and OnDisconnect fires whenever it
                    // has a subscriber.
                    mainSocket.Close();
                    mainSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    mainSocket.NoDelay = true;
                    mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                    mainSocket.DontFragment = true;
                    mainSocket.SendTimeout = 1000;
                    if (!mainSocket.Connected)
                    {
                        if (this.OnDisconnect != null)
                            this.OnDisconnect();
                    }
                }
                else
                {
                    // Copies exactly the received bytes, for example 120 of the 8192, for
                    // ReceivedBytes.
                    mBytesReceived = dataBuffer.Take(BytesReceived).ToArray();

                    // A code-page decode yields at most one char per byte, so this array is large
                    // enough; any unused tail stays as '\0' characters in the string.
                    char[]? chars = new char[BytesReceived];
                    encoding.GetChars(dataBuffer, 0, BytesReceived, chars, 0);
                    mTextReceived = new String(chars);

                    // Completes a line split across chunks: a previous chunk ending "A:hel"
                    // followed by "lo\r\n" gives "A:hello\r\n".
                    if (oldText != null && !string.IsNullOrEmpty(oldText))
                    {
                        mTextReceived = oldText + mTextReceived;
                    }

                    // Runs synchronously on the callback thread before the next receive is posted,
                    // so slow Message or DataElab handlers delay reading from the socket.
                    ReceiveDataInternet(mTextReceived);

                    //Wait to Receive More Data
                    WaitForData(mainSocket);
                }
            }
            catch (ArgumentException err)
            {
                // After any exception in this method no new receive is posted, so receiving stops;
                // here the error is only reported.
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
            }
            catch (InvalidOperationException err)
            {
                // The socket is closed but not replaced. OnDisconnect runs when it has a
                // subscriber; otherwise the error is reported through OnError.
                mainSocket.Close();
                if (!mainSocket.Connected)
                {
                    if (this.OnDisconnect != null)
                        this.OnDisconnect();
                    else
                    {
                        if (this.OnError != null)
                        {
                            this.OnError(err.Message, null, 0);
                        }
                    }
                }
            }
            catch (SocketException err)
            {
                // Errors such as a reset connection are reported with their code; OnDisconnect
                // follows only if the socket now reports not connected.
                if (this.OnError != null)
                {
                    this.OnError(err.Message, mainSocket, err.ErrorCode);
                }
                if (!mainSocket.Connected)
                {
                    if (this.OnDisconnect != null)
                        this.OnDisconnect();
                }
            }
        }

        /// <summary>
        /// The whole body sits in a catch-all, so an exception from DataElab or a Message
        /// subscriber is swallowed and the remaining messages of that chunk are dropped.
        /// </summary>
        private void ReceiveDataInternet(string data)
        {
            try
            {
                string command, destUtente;
                List<string> messages = new List<string>();
                List<string> fields = new List<string>();
                // True only when the chunk ends exactly on a line boundary, which means no partial
                // line has to be kept.
                bool compleated = data.EndsWith("\r\n");

                // RemoveEmptyEntries drops blank lines, so "\r\n\r\n" yields no messages at all.
                messages.InsertRange(0, data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                // When the chunk did not end with CRLF, the last segment is incomplete:
                // "A:hi\r\nB:par" processes "A:hi" now and keeps "B:par" in oldText. A last
                // segment starting with '\0' is not carried over.
                if (!compleated && messages.Count > 0 && !string.IsNullOrEmpty(messages[messages.Count - 1]) && !string.IsNullOrEmpty(messages[messages.Count - 1]) && messages[messages.Count - 1][0] != 0)
                {
                    oldText = messages[messages.Count - 1];
                    messages.RemoveAt(messages.Count - 1);
                }
                else
                    oldText = string.Empty;

                foreach(var selmessage in messages)
                {
                    // These messages are matched before the colon test, so they need no ':' and
                    // are never raised as text.
                    if (selmessage.StartsWith("\u0014", StringComparison.Ordinal) && selmessage.Length == 31)
                    {
                        dataElab.ElabDataReiPro(selmessage);
                        continue;
                    }
                    else
                    {
                        // Every other message needs a colon; messages without one are ignored. The
                        // text after the first colon is the payload.
                        int pos = selmessage.IndexOf(':');
                        if (pos != -1)
                        {
                            fields.Clear();
                            // For example "op1:$START#$#a#$#b" gives the payload "$START#$#a#$#b"
                            // and the fields "$START", "a" and "b".
                            destUtente = selmessage.Substring(pos + 1);
                            // The same list instance is cleared and refilled for each message, so
                            // a handler that keeps a reference to it sees the contents change.
                            fields.InsertRange(0, destUtente.Split(new string[] { SEPARATOR_CHAR }, StringSplitOptions.None));

                            if (destUtente.StartsWith("$START"))
                            {
                                dataElab.ElabData(destUtente, fields);
                                continue;
                            }

                            // "$STOP" payloads are consumed without any action.
                            if (destUtente.StartsWith("$STOP"))
                            {
                                continue;
                            }

                            // Only payloads whose first character is printable (code 32 or above)
                            // raise Message; a payload starting with a control character is
                            // dropped.
                            if (destUtente.Length > 0 && destUtente[0] >= 32 && messages.Count > 0 && selmessage.Length > 0)
                            {
                                // Removes only the first character of the whole line, so the name
                                // and the colon stay: "Xop1:hi" is raised as "op1:hi" plus a
                                // newline.
                                OnMessage(selmessage.Substring(1) + Environment.NewLine);
                                continue;
                            }
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Runs on the socket callback thread, so subscribers that touch a UI must marshal back to
        /// it; subclasses can override this to intercept lines.
        /// </summary>
        protected virtual void OnMessage(string message)
        {
            this.Message?.Invoke(this, new MessageEventArgs(message));
        }

        /// <summary>
        /// This Sub Send a String of Text
        /// </summary>
        /// <param name="mens">Text to Send</param>
        public bool SendText(string mens)
        {
            // Returns false without raising OnError when there is no connection.
            if (!Connected)
            {
                return false;
            }
            try
            {
                // No terminator is added; the receiving side splits on CRLF, so callers must
                // append "\r\n" themselves, as SendUserText does.
                byte[] msg = System.Text.Encoding.UTF8.GetBytes(mens);

                // A blocking send counts as success only if every byte was accepted; a partial
                // send returns false without raising OnError.
                if (mainSocket.Send(msg) == msg.Length)
                {
                    if (this.OnWrite != null)
                    {
                        this.mTextSent = mens;
                        this.OnWrite(mainSocket);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (ArgumentException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (ObjectDisposedException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (SocketException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, this.mainSocket, err.ErrorCode);
                }
                return false;
            }
        }
        /// <summary>
        /// Send Data To Remote Station
        /// </summary>
        /// <param name="mens">Text to Send</param>
        /// <returns>True if Send successfuly False if Send problems</returns>
        public bool SendData(byte[] mens, int length)
        {
            // Unlike SendText there is no Connected check, so sending on an unconnected socket
            // surfaces as a SocketException reported through OnError.
            try
            {
                // Sends the first length bytes of mens; a length larger than the array throws an
                // ArgumentOutOfRangeException, which is caught as ArgumentException.
                int size = mainSocket.Send(mens, length, SocketFlags.None);

                if (size == length)
                {
                    if (this.OnWrite != null)
                    {
                        // The bytes sent are decoded back into text so that WriteText can expose
                        // them.
                        this.mTextSent = System.Text.Encoding.UTF7.GetString(mens, 0, size);
                        this.OnWrite(mainSocket);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (ArgumentException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (ObjectDisposedException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (SocketException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, this.mainSocket, err.ErrorCode);
                }
                return false;
            }
        }
        /// <summary>
        /// SInvia Un File
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public bool SendFile(string FileName)
        {
            try
            {
                return true;
            }
            catch (System.IO.FileNotFoundException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (ObjectDisposedException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (SocketException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, this.mainSocket, err.ErrorCode);
                }
                return false;
            }
        }
        /// <summary>
        /// Transferts a file to one or all Stations
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="PreString"></param>
        /// <param name="PosString"></param>
        /// <returns></returns>
        public bool SendFile(string FileName, string PreString, string PosString)
        {
            try
            {
                System.Text.Encoding.UTF8.GetBytes(PreString);
                System.Text.Encoding.UTF8.GetBytes(PosString);
                return true;
            }
            catch (ArgumentException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (ObjectDisposedException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, null, 0);
                }
                return false;
            }
            catch (SocketException err)
            {
                if (this.OnError != null)
                {
                    this.OnError(err.Message, this.mainSocket, err.ErrorCode);
                }
                return false;
            }
        }
        private void FileSendCallback(System.IAsyncResult ar)
        {
            Socket soc = (Socket)ar.AsyncState;

            if (this.OnSendFile != null)
            {
                this.OnSendFile(soc);
            }

        }
        /// <summary>
        /// Disconnect the remote Station
        /// </summary>
        /// <returns>Return True if connected false if problems</returns>
        public bool Disconnect()
        {
            // Set before the disconnect starts, so the pending receive that completes as the
            // connection drops is ignored instead of raising events.
            Closing = true;
            // Completes in ConfirmDisconnect, which replaces the socket and raises OnDisconnect;
            // that event, not the return value, marks the end.
            mainSocket.BeginDisconnect(false, new AsyncCallback(ConfirmDisconnect), null);
            // Reads the state right after the disconnect has been started, before
            // ConfirmDisconnect has necessarily run.
            if (!mainSocket.Connected)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public void SetUser(string user)
        {
            // An empty name, the default, turns SendUserText and SendUserRequest into silent
            // no-ops.
            _user = user;
        }
        public void SendUserText(string message)
        {
            if(_user == string.Empty)
            {
                return;
            }
            // SetUser("op1") followed by SendUserText("hi") sends "op1:hi\r\n", whose colon
            // matches the split in ReceiveDataInternet; the send result is discarded.
            SendText(_user + ":" + message+"\r\n");
        }
        public void SendUserRequest(string message)
        {
            if (_user == string.Empty)
            {
                return;
            }
            SendText("\u0019" +_user + ":" + message + "\r\n");
        }
    }
}
