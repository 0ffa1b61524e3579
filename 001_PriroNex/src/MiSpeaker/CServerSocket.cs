/*
 * Runs a TCP server that accepts clients asynchronously, keeps them in a synchronized list
 * addressed by index, and reads each client's data in 1024-byte chunks decoded with the system
 * ANSI code page. Active binds the listener and starts an accept loop. For each new socket,
 * OnClientConnect queues a receive and then queues the next accept. OnDataReceived decodes each
 * chunk, prepends any partial line held for that socket, and hands the text to
 * ReceiveDataInternet, which splits it into CRLF lines and routes them to DataElab, a greeting
 * reply or the Message event. Deactive closes everything and builds a new listener, so Active can
 * be called again once an endpoint has been set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using PriroNex.Controls;

namespace PriroNex
{
    public class CServerSocket
    {
        /// <summary>
        /// These events are raised from the thread-pool callbacks of the asynchronous accept and
        /// receive, not on the thread that called Active.
        /// </summary>
        public delegate void ConnectionDelegate(Socket soc);
        public event ConnectionDelegate OnConnect;
        public event ConnectionDelegate OnDisconnect;
        public event ConnectionDelegate OnRead;
        public event ConnectionDelegate OnWrite;
        /// <summary>
        /// OnError receives the exception message, the socket involved or null, and the socket
        /// error code, or 0 when the exception carries none.
        /// </summary>
        public delegate void ErrorDelegate(string ErroMessage, Socket soc, int ErroCode);
        public event ErrorDelegate OnError;
        public delegate void ListenDelegate();
        public event ListenDelegate OnListen;
        public delegate void CloseConnectionsDelegate();
        public event CloseConnectionsDelegate OnCloseConnections;
        // Eventi personalizzati
        public delegate void MessageHandler(object sender, MessageEventArgs e);
        public event MessageHandler Message;
        /// <summary>
        /// Holds accepted sockets in accept order. SendText, CloseConnection, Connected and
        /// RemoteAddress address them by position, so removing a disconnected socket shifts the
        /// index of every later one.
        /// </summary>
        ArrayList Clients = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Listening socket; Deactive replaces it with a new one because a closed Socket cannot be
        /// bound again.
        /// </summary>
        Socket mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Created once on the first receive and then shared by every later receive on every
        /// client.
        /// </summary>
        AsyncCallback WorkerCallBack;
        IPEndPoint serverEndPoint;
        int mPort;
        /// <summary>
        /// Single slot for the last chunk from any client; each new chunk replaces it, whichever
        /// socket sent it.
        /// </summary>
        byte[] mBytesReceived;
        string mTextReceived = "";
        string mTextSent = "";
        bool mListening;
        /// <summary>
        /// Splits the payload after a line's first colon into the field list passed to
        /// DataElab.ElabData.
        /// </summary>
        const string SEPARATOR_CHAR = "#$#";
        DataElab dataElab = new DataElab();
        object lockObject = new object();

        System.Text.Encoding encoding;
        /// <summary>
        /// GetACP returns the Windows ANSI code page identifier, and Encoding.GetEncoding turns it
        /// into the encoding used to decode received bytes.
        /// </summary>
        [DllImport("Kernel32.dll")]
        internal static extern int GetACP();
        static Encoding CreateDefaultEncoding()
        {
            return Encoding.GetEncoding(GetACP());
        }
        /// <summary>
        /// Pairs a socket with its own 1024-byte buffer. It travels as the AsyncState of each
        /// receive, so every pending receive writes into a separate buffer.
        /// </summary>
        private class SocketPacket
        {
            public Socket m_currentSocket;
            public byte[] dataBuffer = new byte[1024];

            public SocketPacket(Socket soc)
            {
                m_currentSocket = soc;
            }
        }

        /// <summary>
        /// Leaves serverEndPoint unset, so SetPort must be called before Active, which binds to
        /// that endpoint.
        /// </summary>
        public CServerSocket()
        {
            //Impostazioni per configurazione rete rapida e ad alta capienza
            mainSocket.DontFragment = true;             // per evitare la frammentazione pacchetti TCP non è necessario inserire ritardi per evitare crash
            // A blocking Send that cannot finish within 1000 ms fails with a SocketException
            // instead of waiting indefinitely.
            mainSocket.SendTimeout = 1000;
            mainSocket.NoDelay = true;
            mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true); // per controllare lo stato della connessione
            mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true); // per fare dump delle informazioni fra campo kernel e livello applciativo

            encoding = CreateDefaultEncoding();
        }
        /// <summary>
        /// IPEndPoint rejects ports outside 0-65535 with an exception, which is routed to the catch
        /// below.
        /// </summary>
        public CServerSocket(int port)
        {
            try
            {
                //Impostazioni per configurazione rete rapida e ad alta capienza
                mainSocket.DontFragment = true;             // per evitare la frammentazione pacchetti TCP non è necessario inserire ritardi per evitare crash
                mainSocket.SendTimeout = 1000;
                mainSocket.NoDelay = true;
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true); // per controllare lo stato della connessione
                mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true); // per fare dump delle informazioni fra campo kernel e livello applciativo


                mPort = port;
                serverEndPoint = new IPEndPoint(IPAddress.Any, mPort);
                encoding = CreateDefaultEncoding();
            }
            catch (Exception ex)
            {
                if (OnError != null) { OnError.Invoke(ex.Message, null, 0); }
            }
        }
        /// <summary>
        /// Only replaces the endpoint. It takes effect at the next Active, because an already bound
        /// listener keeps its port until Deactive.
        /// </summary>
        public void SetPort(int port)
        {
            try
            {
                mPort = port;
                serverEndPoint = new IPEndPoint(IPAddress.Any, mPort);
            }
            catch (Exception ex)
            {
                if (OnError != null) { OnError.Invoke(ex.Message, null, 0); }
            }
        }

        public int Port
        {
            get
            {
                return mPort;
            }
        }
        /// <summary>
        /// Read-and-clear: returns the last chunk and sets the slot to null, so a second read
        /// returns null until new data arrives.
        /// </summary>
        public byte[] ReceivedBytes
        {
            get
            {
                byte[] b = null;
                if (mBytesReceived != null)
                {
                    b = mBytesReceived;
                    mBytesReceived = null;
                }
                return b;

            }
        }
        /// <summary>
        /// Read-and-clear. After processing, the value includes any partial line carried over from
        /// that socket's previous chunk.
        /// </summary>
        public string ReceivedText
        {
            get
            {
                string s = mTextReceived;
                mTextReceived = "";
                return s;
            }
        }
        /// <summary>
        /// Holds the last text passed to SendText, but SendText stores it only when OnWrite has
        /// subscribers; reading resets it to empty.
        /// </summary>
        public string WriteText
        {
            get
            {
                string s = mTextSent;
                mTextSent = "";
                return s;
            }
        }
        public int ActiveConnections
        {
            get { return Clients.Count; }
        }

        // avvia la funzione di ricezione
        Dictionary<Socket, string> oldText = new Dictionary<Socket, string>();
        /// <summary>
        /// Sets mListening before BeginAccept because OnClientConnect ignores completions while it
        /// is false. Returns false and clears the flag on a SocketException, for example when the
        /// port is already bound by another socket.
        /// </summary>
        public bool Active()
        {
            try
            {
                mListening = true;
                mainSocket.Bind(serverEndPoint); // blocca la porta TCP sulla board
                mainSocket.Listen(0);
                mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
                if (OnListen != null) OnListen.Invoke();
                return true;
            }
            catch (SocketException ae)
            {
                mListening = false;
                if (OnError != null) { OnError.Invoke(ae.Message, mainSocket, ae.ErrorCode); }
                return false;
            }



        }

        /// <summary>
        /// Ends the accept, queues the first receive, adds the socket to Clients, raises OnConnect
        /// and applies the socket options. If Deactive has cleared mListening, the callback does
        /// nothing and the accept loop ends. Closing the listener completes the pending accept with
        /// ObjectDisposedException, which is reported without queuing another accept.
        /// </summary>
        private void OnClientConnect(IAsyncResult asyn)
        {

            try
            {
                if (mListening)
                {
                    var clientSocket = mainSocket.EndAccept(asyn);


                    try
                    {
                        // The receive is queued before the socket is added to Clients, so its
                        // first data can be processed before it has an index.
                        WaitForData(clientSocket);
                        lock (this)
                        {
                            Clients.Add(clientSocket);
                        }

                        if (OnConnect != null) OnConnect.Invoke(clientSocket);

                        //Impostazioni per configurazione rete rapida e ad alta capienza
                        clientSocket.DontFragment = true;             // per evitare la frammentazione pacchetti TCP non è necessario inserire ritardi per evitare crash
                        clientSocket.SendTimeout = 1000;
                        clientSocket.NoDelay = true;
                        clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true); // per controllare lo stato della connessione
                        clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true); // per fare dump delle informazioni fra campo kernel e livello applciativo
                    }
                    catch (SocketException ex)
                    {
                        if (OnError != null) OnError.Invoke(ex.Message, clientSocket, ex.ErrorCode);
                    }
                    // Queues the next accept even after a per-client SocketException, so one
                    // failing client does not stop the server from accepting others.
                    AcceptNext();

                }
            }
            catch (ObjectDisposedException ob)
            {
                if (OnError != null) OnError.Invoke(ob.Message, null, 0);
            }
            catch (SocketException se)
            {
                if (OnError != null) OnError.Invoke(se.Message, null, se.ErrorCode);
                // An accept-level SocketException is reported and the accept loop is restarted.
                AcceptNext();
            }

        }

        private void AcceptNext()
        {
            try
            {
                if (mListening) mainSocket.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (ObjectDisposedException ob)
            {
                if (OnError != null) OnError.Invoke(ob.Message, null, 0);
            }
            catch (SocketException se)
            {
                if (OnError != null) OnError.Invoke(se.Message, mainSocket, se.ErrorCode);
            }
        }


        /// <summary>
        /// Allocates a fresh SocketPacket for every receive, so each chunk is read into a new
        /// buffer.
        /// </summary>
        private void WaitForData(Socket soc)
        {
            try
            {
                if (WorkerCallBack == null)
                {
                    WorkerCallBack = new AsyncCallback(OnDataReceived);
                }
                SocketPacket theSocPkt = new SocketPacket(soc);
                soc.BeginReceive(theSocPkt.dataBuffer, 0, theSocPkt.dataBuffer.Length, SocketFlags.None, WorkerCallBack, theSocPkt);

            }
            catch (SocketException ae)
            {
                if (OnError != null) { OnError.Invoke(ae.Message, soc, ae.ErrorCode); }
            }

        }
        /// <summary>
        /// Handles one completed receive. It reports a disconnect, or it decodes and processes the
        /// data and then queues the next receive on the same socket.
        /// </summary>
        private void OnDataReceived(IAsyncResult asyn)
        {
            SocketPacket theSockId = (SocketPacket)asyn.AsyncState;
            try
            {


                // Ricezione dati
                int iRx = theSockId.m_currentSocket.EndReceive(asyn);
                // EndReceive returns 0 when the peer has shut down the connection. The socket is
                // closed, OnDisconnect is raised and the socket is removed from Clients, and no
                // further receive is queued, so reading stops.
                if (iRx < 1)
                {
                    // chiusura client connesso se controller disconnesso o USB scollegata
                    theSockId.m_currentSocket.Close();
                    if (!theSockId.m_currentSocket.Connected)
                    {
                        if (OnDisconnect != null) OnDisconnect.Invoke(theSockId.m_currentSocket);

                        // rimuove il socket dalla lista
                        Clients.Remove(theSockId.m_currentSocket);
                        theSockId.m_currentSocket = null;
                    }
                    return;
                }

                // Serializes decoding and the shared slots across callbacks from different
                // clients.
                lock (lockObject)
                {
                    mBytesReceived = new byte[iRx];

                    char[] charbuff = new char[encoding.GetCharCount(theSockId.dataBuffer, 0, iRx)];
                    Array.Copy(theSockId.dataBuffer, mBytesReceived, iRx);
                    encoding.GetChars(theSockId.dataBuffer, 0, iRx, charbuff, 0);
                    mTextReceived = new string(charbuff);

                    #region Gestione dei messaggi troppo lunghi
                    // The first chunk from a socket creates an empty carry-over entry. Later
                    // chunks prepend the unfinished line saved earlier: "A:hi\r\nB:pa" saves
                    // "B:pa", and a following "rt\r\n" becomes "B:part\r\n".
                    if (!oldText.ContainsKey(theSockId.m_currentSocket))
                    {
                        oldText.Add(theSockId.m_currentSocket, string.Empty);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(oldText[theSockId.m_currentSocket]))
                        {
                            mTextReceived = oldText[theSockId.m_currentSocket] + mTextReceived;
                        }
                    }
                    #endregion

                    // Runs inside the lock, so DataElab calls and Message handlers hold it and
                    // delay processing for every other client until they return.
                    ReceiveDataInternet(theSockId.m_currentSocket, mTextReceived);

                    if (OnRead != null) OnRead.Invoke(theSockId.m_currentSocket);
                }

                // The next receive is queued only after processing, so each socket has at most one
                // pending receive and its chunks are handled in arrival order.
                WaitForData(theSockId.m_currentSocket);
            }
            catch (InvalidOperationException ioe)
            {
                // An InvalidOperationException here is treated as the end of the connection. The
                // socket is closed if still connected, then reported through OnDisconnect and
                // removed from Clients.
                if (theSockId.m_currentSocket.Connected)
                    theSockId.m_currentSocket.Close();

                if (!theSockId.m_currentSocket.Connected)
                {
                    if (OnDisconnect != null) OnDisconnect.Invoke(theSockId.m_currentSocket);

                    // rimuove il socket dalla lista
                    Clients.Remove(theSockId.m_currentSocket);
                    theSockId.m_currentSocket = null;
                }
                else
                {
                    if (OnError != null) OnError.Invoke(ioe.Message, null, 0);
                }
            }
            catch (SocketException ex)
            {
                // A SocketException, such as a reset connection, is reported first. If the socket
                // no longer reports Connected, it is also treated as a disconnect and removed.
                if (OnError != null) OnError.Invoke(ex.Message, theSockId.m_currentSocket, ex.ErrorCode);


                if (!theSockId.m_currentSocket.Connected)
                {
                    if (OnDisconnect != null) OnDisconnect.Invoke(theSockId.m_currentSocket);

                    // rimuove il socket dalla lista
                    Clients.Remove(theSockId.m_currentSocket);
                    theSockId.m_currentSocket = null;
                }
            }

        }
        /// <summary>
        /// Splits the text on CRLF and drops empty entries. If the text does not end in CRLF, the
        /// last piece is kept in oldText for the next chunk instead of being processed. For
        /// "X:a\r\nX:b" only "X:a" is handled now and "X:b" is saved. Text that ends in CRLF clears
        /// the saved piece.
        /// </summary>
        private void ReceiveDataInternet(Socket socket, string data)
        {
            try
            {
                List<string> list = new List<string>();
                List<string> strData = new List<string>();
                bool endData = false;

                if (data.EndsWith("\r\n")) endData = true;

                list.InsertRange(0, data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));


                // A trailing piece whose first character is code 0 is processed immediately rather
                // than held as a partial line.
                if (!endData && list.Count != 0 && !string.IsNullOrEmpty(list[list.Count - 1]) && list[list.Count - 1][0] != 0)
                {
                    oldText[socket] = list[list.Count - 1];
                    list.RemoveAt(list.Count - 1);
                }
                else
                {
                    oldText[socket] = string.Empty;
                }
                foreach (string str in list)
                {
                    // Lines that begin with character 0x14 and are exactly 31 characters long go
                    // to ElabDataReiPro unchanged.
                    if (str.StartsWith(((char)0x14).ToString(), StringComparison.Ordinal) && str.Length == 31)
                    {
                        dataElab.ElabDataReiPro(str);
                    }
                    else if (str.StartsWith("UserName="))
                    {
                        // The "UserName=" prefix contains '=', so indice is found here. The reply
                        // goes back to the same socket, encoded in UTF-8 (unlike SendText),
                        // prefixed with character 0x19, using localized string 749 and ending in
                        // CRLF.
                        int indice = str.IndexOf('=');

                        if (indice != -1)
                        {
                            string username = str.Substring(indice + 1);
                            socket.Send(Encoding.UTF8.GetBytes(((char)0x19).ToString() + "PriroNex:" + username + " " + MultiLang.ml.ml_string(749, "is connected") + "\r\n"));
                        }
                    }
                    else
                    {
                        // For other lines, the text after the first colon is the payload. Lines
                        // without a colon are ignored.
                        int i = str.IndexOf(':');

                        if (i != -1)
                        {
                            strData.Clear();
                            string stringa = str.Substring(i + 1);
                            // StringSplitOptions.None keeps empty fields, so field positions are
                            // preserved: "$START#$#1#$#" gives ["$START", "1", ""].
                            strData.InsertRange(0, stringa.Split(new string[] { SEPARATOR_CHAR }, StringSplitOptions.None));

                            // Payloads beginning with "$START" go to ElabData together with the
                            // whole payload and its fields.
                            if (stringa.StartsWith("$START"))
                            {
                                dataElab.ElabData(stringa, strData);
                            }
                            else
                            {
                                // Other payloads reach the Message event unless they begin with
                                // "$STOP", are empty, or start with a control character below
                                // space. The event gets the whole line minus its first character,
                                // plus Environment.NewLine, so "Bob:hello" becomes "ob:hello"
                                // followed by a newline.
                                if (!stringa.StartsWith("$STOP") && stringa.Length > 0 && stringa[0] >= 32)
                                {
                                    if (list.Count > 0)
                                    {
                                        if (str.Length > 0)
                                        {
                                            OnMessage(str.Substring(1) + Environment.NewLine);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Uses the null-conditional call, so a message with no subscribers is dropped. Being
        /// virtual, a subclass can intercept messages.
        /// </summary>
        protected virtual void OnMessage(string message)
        {
            Message?.Invoke(this, new MessageEventArgs(message));
        }
        /// <summary>
        /// Encodes with Encoding.Default and sends synchronously on the caller's thread. Returns
        /// true only when Send reports every byte written. No line terminator is added.
        /// </summary>
        public bool SendText(string mens, int SocketIndex)
        {
            if (Clients.Count - 1 >= SocketIndex)
            {

                Socket soc = (Socket)Clients[SocketIndex];

                try
                {
                    byte[] byData = System.Text.Encoding.Default.GetBytes(mens);

                    if (soc.Send(byData) == byData.Length)
                    {
                        if (OnWrite != null)
                        {
                            mTextSent = mens;
                            OnWrite.Invoke(soc);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (ArgumentException ae)
                {
                    if (OnError != null) { OnError.Invoke(ae.Message, null, 0); }
                    return false;
                }
                catch (ObjectDisposedException ob)
                {
                    if (OnError != null) { OnError.Invoke(ob.Message, null, 0); }
                    return false;
                }
                catch (SocketException se)
                {
                    if (OnError != null) { OnError.Invoke(se.Message, null, 0); }
                    return false;
                }
            }
            else
            {
                if (OnError != null) { OnError.Invoke("Index was out of range. Must be non-negative and less than the size of the collection.", null, 0); }
                return false;
            }
        }
        /// <summary>
        /// True between a successful Active and the next Deactive, or after Active fails.
        /// </summary>
        public bool Listening()
        {
            return mListening;
        }

        #region Chiusura / Primo piano
        /// <summary>
        /// Clears mListening first so the pending accept callback stops the loop, then closes the
        /// listener. Each client gets OnDisconnect before it is closed, and the result is true only
        /// if every closed socket reports not Connected. Afterwards the list is cleared,
        /// OnCloseConnections is raised and a new listener is built with the same options.
        /// </summary>
        public bool Deactive()
        {
            mListening = false;
            bool ok = true;

            #region Blocca nuove connessioni
            if (mainSocket != null)
            {
                mainSocket.Close();
            }
            #endregion

            #region Chiusura connessioni attive
            // The count is captured once, before any socket is closed.
            for (int i = Clients.Count, k = 0; k < i; k++)
            {
                Socket soc = (Socket)Clients[k];
                if (soc != null)
                {
                    if (OnDisconnect != null) OnDisconnect.Invoke(soc);
                    soc.Close();
                    ok = ok && !soc.Connected;
                }
            }
            #endregion

            #region Pulizia Array
            Clients.Clear();
            #endregion

            #region Evento finale
            if (OnCloseConnections != null) OnCloseConnections.Invoke();
            #endregion

            #region Riconfigurazione socket principale
            mainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            //Impostazioni per configurazione rete rapida e ad alta capienza NO DELAY
            mainSocket.DontFragment = true;             // per evitare la frammentazione pacchetti TCP non è necessario inserire ritardi per evitare crash
            mainSocket.SendTimeout = 1000;
            mainSocket.NoDelay = true;
            mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true); // per controllare lo stato della connessione
            mainSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true); // per fare dump delle informazioni fra campo kernel e livello applciativo
            #endregion

            return ok;
        }
        #endregion

        #region Chiudi connessione
        /// <summary>
        /// Closes the socket but does not remove it from Clients here. Its pending receive then
        /// completes with an exception, finds the socket disconnected and removes it, which shifts
        /// the indices of later sockets.
        /// </summary>
        public bool CloseConnection(int SocketIndex)
        {
            if (Clients.Count - 1 >= SocketIndex)
            {
                Socket soc = (Socket)Clients[SocketIndex];
                if (soc != null)
                {
                    soc.Close();
                }
                if (!soc.Connected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (OnError != null) { OnError.Invoke("Index was out of range. Must be non-negative and less than the size of the collection.", null, 0); }
                return false;
            }

        }
        #endregion

        /// <summary>
        /// Socket.Connected reflects the state as of the last I/O operation, not a live check of
        /// the peer.
        /// </summary>
        public bool Connected(int SocketIndex)
        {
            if (Clients.Count - 1 >= SocketIndex)
            {
                return ((Socket)Clients[SocketIndex]).Connected;
            }
            else
            {
                return false;
            }
        }

        public string RemoteAddress(int SocketIndex)
        {
            string IP;

            if (Clients.Count - 1 >= SocketIndex)
            {
                Socket soc = (Socket)Clients[SocketIndex];
                try
                {
                    String complete = soc.RemoteEndPoint.ToString();
                    IP = complete.Substring(0, complete.IndexOf(":"));
                }
                catch (ArgumentException ae)
                {
                    if (OnError != null) { OnError.Invoke(ae.Message, null, 0); }
                    return "";
                }
                catch (SocketException se)
                {
                    if (OnError != null) { OnError.Invoke(se.Message, null, 0); }
                    return "";
                }
            }
            else
            {
                return "";
            }
            return IP;
        }

        /// <summary>
        /// Performs a blocking reverse DNS lookup on the address; an address that cannot be
        /// resolved raises SocketException and yields "".
        /// </summary>
        public string RemoteHost(int SocketIndex)
        {
            string Host;
            if (Clients.Count - 1 >= SocketIndex)
            {
                Socket soc = (Socket)Clients[SocketIndex];
                try
                {
                    String complete = soc.RemoteEndPoint.ToString();
                    complete = complete.Substring(0, complete.IndexOf(":"));
                    Host = Dns.GetHostEntry(complete).HostName;

                }
                catch (ArgumentException ae)
                {
                    if (OnError != null) { OnError.Invoke(ae.Message, null, 0); }
                    return "";
                }
                catch (SocketException se)
                {
                    if (OnError != null) { OnError.Invoke(se.Message, null, 0); }
                    return "";
                }
            }
            else
            {
                return "";
            }
            return Host;
        }

        /// <summary>
        /// Gives the current index of a socket, for example one passed to OnConnect or OnRead, for
        /// the index-based methods. Returns -1 once the socket has been removed.
        /// </summary>
        public int IndexOf(Socket soc)
        {
            return Clients.IndexOf(soc);
        }
    }
}
