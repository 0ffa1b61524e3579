/*
 * A WPF settings panel for six kinds of data connection: TCP client, TCP server, text file,
 * database, serial port and webcam. The constructor reads saved values from PriroNexConfig into
 * the text boxes and combo boxes. The connect handlers then open or close each channel and raise
 * the matching Connected/Disconnected events. Socket callbacks are queued onto the UI thread
 * through Dispatcher.BeginInvoke before they touch controls or the connected flags. SaveSettings
 * writes the current UI values back, and most connect attempts call it. The inizialized flag keeps
 * the selection-change handlers idle while the constructor fills the combos.
 */
using DataAccess;
using PriroNex.Class;
using Microsoft.Win32;
using MultiLang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.IO.MemoryMappedFiles;
using System.Text.Json;
using System.Net.Security;
using VidGrabNoForm;
using System.Windows.Input;
namespace PriroNex.Controls
{
    /// <summary>
    /// Interaction logic for Connection.xaml
    /// </summary>
    public partial class Connection : System.Windows.Controls.UserControl
    {
        public delegate void ClientConnectHandler(object sender, ClientConnectEventArgs e);
        public delegate void ClientDisconnectHandler(object sender, System.EventArgs e);
        public delegate void FileConnectHandler(object sender, System.EventArgs e);
        public delegate void FileDisconnectHandler(object sender, System.EventArgs e);
        public delegate void ServerConnectHandler(object sender, System.EventArgs e);
        public delegate void ServerDisconnectHandler(object sender, System.EventArgs e);
        public delegate void WebcamConnectHandler(object sender, System.EventArgs e);
        public delegate void WebcamDisconnectHandler(object sender, System.EventArgs e);
        public delegate void SerialConnectHandler(object sender, System.EventArgs e);
        public delegate void SerialDisconnectHandler(object sender, System.EventArgs e);
        public delegate void MessageHandler(object sender, MessageEventArgs e);
        public event ClientConnectHandler ClientConnected;
        public event ClientDisconnectHandler ClientDisconnected;
        public event FileConnectHandler FileConnected;
        public event FileDisconnectHandler FileDisconnected;
        public event ServerConnectHandler ServerConnected;
        public event ServerDisconnectHandler ServerDisconnected;
        public event WebcamConnectHandler WebcamConnected;
        public event WebcamDisconnectHandler WebcamDisconnected;
        public event SerialConnectHandler SerialConnected;
        public event SerialDisconnectHandler SerialDisconnected;
        public event MessageHandler Message;
        /// <summary>
        /// These flags change only inside SetClientConnected/SetServerConnected and their
        /// disconnect counterparts, which run after the socket reports back, so they reflect
        /// confirmed state rather than an attempt in progress.
        /// </summary>
        private bool clientConnected = false;
        private bool serverConnected = false;
        /// <summary>
        /// Fetched from the application resource "ClientSocket" on the first connect and reused
        /// afterwards; its event handlers are attached only on that first fetch.
        /// </summary>
        private CClientSocket? client = null;
        private CServerSocket? server = null;
        /// <summary>
        /// Created on the first file connect and reused for every later connect and disconnect.
        /// </summary>
        private PriroNex.Class.TextView? textView = null;
        /// <summary>
        /// The file connect handlers read this field, not the text box, so the path comes from the
        /// saved setting or from the browse dialog, which sets both.
        /// </summary>
        private string textViewPath = string.Empty;
        private GTSerialPort serialPort = new GTSerialPort();
        /// <summary>
        /// Set as the constructor's last step; the two SelectionChanged handlers return early until
        /// then, so the initial SelectedIndex assignments neither prompt the user nor overwrite the
        /// connection string.
        /// </summary>
        private bool inizialized = false;
        /// <summary>
        /// Raw table list as typed by the user; it is split on CR, LF, ';', ',' and '"' only when a
        /// database connect is attempted.
        /// </summary>
        private string dbTables = string.Empty;
        public Connection()
        {
            InitializeComponent();
            // In the designer, no registry, device or port lookups run, so the control renders
            // with its XAML defaults.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                if (PriroNexConfig.Instance.GetRegistryValue<string>("Server") != string.Empty)
                {
                    // The server is saved as one dotted string and spread over four octet boxes.
                    string[] IP = PriroNexConfig.Instance.GetRegistryValue<string>("Server").Split('.');
                    // Fewer than four parts throws IndexOutOfRangeException. For "10.0.1", boxes
                    // 1–3 are filled before IP[3] throws, and the catch then clears all four.
                    try
                    {
                        textBoxIP1.Text = IP[0];
                        textBoxIP2.Text = IP[1];
                        textBoxIP3.Text = IP[2];
                        textBoxIP4.Text = IP[3];
                    }
                    catch
                    {
                        textBoxIP1.Text = string.Empty;
                        textBoxIP2.Text = string.Empty;
                        textBoxIP3.Text = string.Empty;
                        textBoxIP4.Text = string.Empty;
                    }
                }
                else
                {
                    textBoxIP1.Text = string.Empty;
                    textBoxIP2.Text = string.Empty;
                    textBoxIP3.Text = string.Empty;
                    textBoxIP4.Text = string.Empty;
                }
                string strPort;
                // An empty saved port falls back to 1971; the server port has no default and stays
                // blank.
                if (PriroNexConfig.Instance.GetRegistryValue<string>("Port") == string.Empty)
                {
                    strPort = "1971";
                }
                else
                {
                    strPort = PriroNexConfig.Instance.GetRegistryValue<string>("Port");
                }
                string strServerPort;
                if (PriroNexConfig.Instance.GetRegistryValue<string>("ServerPort") == string.Empty)
                {
                    strServerPort = "";
                }
                else
                {
                    strServerPort = PriroNexConfig.Instance.GetRegistryValue<string>("ServerPort");
                }
                textBoxPortServer.Text = strServerPort;
                textBoxPort.Text = strPort;
                textBoxUser.Text = PriroNexConfig.Instance.GetRegistryValue<string>("User");
                textBoxTextFile.Text = textViewPath = PriroNexConfig.Instance.GetRegistryValue<string>("TextFileConnection");
                // A polling time of 0 is shown as an empty box; the refresh handlers turn an empty
                // or non-numeric entry back into 0.
                textBoxDBRefresh.Text = App.DatabaseView.GlobalPollingTime != 0 ? App.DatabaseView.GlobalPollingTime.ToString() : string.Empty;
                if (textBoxUser.Text == string.Empty)
                    textBoxUser.Text = "PriroNex";
                textBoxDBConnectionString.Text = PriroNexConfig.Instance.GetRegistryValue<string>("DatabaseConnection");
                // DatabaseType is stored one-based, so it is shifted to a zero-based index; a
                // stored 0 gives -1, which leaves no item selected.
                comboBoxDatabaseType.SelectedIndex = PriroNexConfig.Instance.GetRegistryValue<int>("DatabaseType") - 1;
                //web cam type
                string[] videoDevices = App.videoGrabber.VideoDevices.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
                string webcamName = PriroNexConfig.Instance.GetRegistryValue<string>("WebcamName");
                foreach (string videoDevice in videoDevices)
                {
                    comboBoxWebcamType.Items.Add(videoDevice);
                    if (videoDevice == webcamName)
                        comboBoxWebcamType.SelectedIndex = comboBoxWebcamType.Items.Count - 1;
                }
                // If the saved webcam name is not among the present devices, the first device is
                // selected so a start-preview has a valid index.
                if (comboBoxWebcamType.SelectedIndex == -1 && comboBoxWebcamType.Items.Count != 0)
                    comboBoxWebcamType.SelectedIndex = 0;
                //serial type
                var selectedCOMPort = PriroNexConfig.Instance.GetRegistryValue<string>("COMPortName");
                // Index 0 is always this placeholder, so real ports start at index 1; the serial
                // handlers treat any index <= 0 as "no port".
                comboBoxCOMPort.Items.Add(ml.ml_string(728, "NO SERIAL"));
                foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
                {
                    {
                        comboBoxCOMPort.Items.Add(port);
                        if (port == selectedCOMPort)
                            comboBoxCOMPort.SelectedIndex = comboBoxCOMPort.Items.Count - 1;
                    }
                }
                // Because the placeholder is always present, Items.Count is never 0 here, and an
                // unmatched saved port selects the placeholder.
                if (comboBoxCOMPort.SelectedIndex == -1 && comboBoxCOMPort.Items.Count != 0)
                    comboBoxCOMPort.SelectedIndex = 0;
                var selectedBaudRate = PriroNexConfig.Instance.GetRegistryValue<string>("BaudRate");
                //baud rate list
                string[] baudRates = { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" };
                foreach (var rate in baudRates)
                {
                    {
                        comboBoxBaudRate.Items.Add(rate);
                        if (rate == selectedBaudRate)
                            comboBoxBaudRate.SelectedIndex = comboBoxBaudRate.Items.Count - 1;
                    }
                }
                if (comboBoxBaudRate.SelectedIndex == -1 && comboBoxBaudRate.Items.Count != 0)
                    comboBoxBaudRate.SelectedIndex = 0;
                // Only the file-based types (OleDB, Excel, CSV) show the browse button that drops
                // a file path into the connection string.
                switch ((DatabaseType)(comboBoxDatabaseType.SelectedIndex + 1))
                {
                    case DatabaseType.SqlServer:
                    case DatabaseType.MySql:
                        buttonBrowseDatabase.Visibility = Visibility.Hidden;
                        break;
                    case DatabaseType.OleDB:
                    case DatabaseType.Excel:
                    case DatabaseType.CSV:
                        buttonBrowseDatabase.Visibility = Visibility.Visible;
                        break;
                }
                if (comboBoxDatabaseType.SelectedIndex + 1 != (int)DatabaseType.SqlServer)
                    buttonDBTableConnect.Visibility = Visibility.Hidden;
                else
                    buttonDBTableConnect.Visibility = Visibility.Hidden;
                dbTables = PriroNexConfig.Instance.GetRegistryValue<string>("DBTables");
                inizialized = true;
            }
        }
        /// <summary>
        /// Concatenates the four octet boxes unchecked; four empty boxes yield "...".
        /// </summary>
        public string IP
        {
            get { return textBoxIP1.Text + "." + textBoxIP2.Text + "." + textBoxIP3.Text + "." + textBoxIP4.Text; }
        }
        public string User
        {
            get { return textBoxUser.Text; }
        }
        /// <summary>
        /// Toggles the TCP client. On connect, the address is validated, a failure shows a message,
        /// and settings are saved whether or not the attempt went ahead. The button and text boxes
        /// flip only when the socket's connect or disconnect callback arrives.
        /// </summary>
        private void buttonClientConnect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!clientConnected)
            {
                string ip = textBoxIP1.Text + "." + textBoxIP2.Text + "." + textBoxIP3.Text + "." + textBoxIP4.Text;
                string port = textBoxPort.Text;
                if (IsValidIPAddress(ip))
                    if (!ClientConnect(ip, port))
                        System.Windows.MessageBox.Show(ml.ml_string(135, "Connection error"));
                SaveSettings();
            }
            else
            {
                ClientDisconnect();
            }
        }
        /// <summary>
        /// IPAddress.Parse throws on malformed text; the exception text is shown to the user and
        /// false is returned, so callers need not show their own error for a bad address.
        /// </summary>
        bool IsValidIPAddress(string ipaddr)
        {
            try
            {
                IPAddress.Parse(ipaddr);
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "IsValidIPAddress Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Called from inside a dispatcher callback, so the flag and button change at once, while
        /// the text box disables are queued behind it.
        /// </summary>
        private void SetClientConnected()
        {
            buttonConnect.Content = ml.ml_string(136, "Disconnect");
            clientConnected = true;
            SetEnabled(textBoxIP1, false);
            SetEnabled(textBoxIP2, false);
            SetEnabled(textBoxIP3, false);
            SetEnabled(textBoxIP4, false);
            SetEnabled(textBoxUser, false);
            SetEnabled(textBoxPort, false);
        }
        /// <summary>
        /// The whole reset is queued, so it can be called from any thread; clientConnected stays
        /// true until the queued work runs.
        /// </summary>
        private void SetClientDisconnected()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                buttonConnect.Content = ml.ml_string(21, "Connect");
                clientConnected = false;
                SetEnabled(textBoxIP1, true);
                SetEnabled(textBoxIP2, true);
                SetEnabled(textBoxIP3, true);
                SetEnabled(textBoxIP4, true);
                SetEnabled(textBoxUser, true);
                SetEnabled(textBoxPort, true);
            });
        }
        private void SetServerConnected()
        {
            buttonConnectServer.Content = ml.ml_string(136, "Disconnect");
            serverConnected = true;
            SetEnabled(textBoxPortServer, false);
        }
        private void SetServerDisconnected()
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                buttonConnectServer.Content = ml.ml_string(21, "Connect");
                serverConnected = false;
                SetEnabled(textBoxPortServer, true);
            });
        }
        /// <summary>
        /// Each overload queues the change on the control's own dispatcher and returns at once;
        /// successive calls apply in call order.
        /// </summary>
        public void SetEnabled(System.Windows.Controls.Button btn, bool set)
        {
            btn.Dispatcher.BeginInvoke(() => btn.IsEnabled = set);
        }
        public void SetEnabled(System.Windows.Controls.TextBox textBox, bool set)
        {
            textBox.Dispatcher.BeginInvoke(() => textBox.IsEnabled = set);
        }
        public void SetEnabled(System.Windows.Controls.ComboBox comboBox, bool set)
        {
            comboBox.Dispatcher.BeginInvoke(() => comboBox.IsEnabled = set);
        }
        /// <summary>
        /// Returns true as soon as BeginConnect was issued without throwing; whether the connection
        /// succeeded is reported later through Client_OnConnect or Client_OnError. Examples: "abc"
        /// and "70000" both show the port warning and return false. A missing "ClientSocket"
        /// resource leaves client null, and the resulting exception is caught as false.
        /// </summary>
        private bool ClientConnect(string ipAddr, string port)
        {
            bool connectEnabled = false;
            int intPort;
            if (int.TryParse(port, out intPort) && intPort < 65536)
            {
                try
                {
                    // Handlers are attached only when the socket is first taken; on later connects
                    // only the parameters change, so each callback fires once per event instead of
                    // once per connect.
                    if (client == null)
                    {
                        client = (CClientSocket?)(App.Current.Resources["ClientSocket"]);
                        client.SetParameters(ipAddr, intPort);
                        client.OnConnect += Client_OnConnect;
                        client.OnDisconnect += Client_OnDisconnect;
                        client.OnError += Client_OnError;
                        client.Message += client_Message;
                    }
                    else
                        client.SetParameters(ipAddr, intPort);
                    client.BeginConnect();
                    connectEnabled = true;
                }
                catch
                {
                    connectEnabled = false;
                }
            }
            else
            {
                System.Windows.MessageBox.Show(ml.ml_string(138, "Port error"), ml.ml_string(139, "Attention"), MessageBoxButton.OK, MessageBoxImage.Warning);
                connectEnabled = false;
            }
            return connectEnabled;
        }
        /// <summary>
        /// Forwards text from the client socket, and from the server socket too, which is wired to
        /// this same handler, as this control's Message event.
        /// </summary>
        void client_Message(object? sender, MessageEventArgs e)
        {
            OnMessage(e.Message);
        }
        /// <summary>
        /// Only asks a connected socket to disconnect; the UI reset and ClientDisconnected event
        /// come through Client_OnDisconnect.
        /// </summary>
        public void ClientDisconnect()
        {
            if (client != null && client.Connected)
                client.Disconnect();
        }
        /// <summary>
        /// Same pattern as ClientConnect for the listening side: port check, one-time handler
        /// wiring on the "ServerSocket" resource, then Active(). True means listening was
        /// requested; Server_OnListen confirms it.
        /// </summary>
        bool ServerConnect(string port)
        {
            bool connectEnabled = false;
            int intPort;
            if (int.TryParse(port, out intPort) && intPort < 65536)
            {
                try
                {
                    if (server == null)
                    {
                        server = (CServerSocket?)(App.Current.Resources["ServerSocket"]);
                        server.SetPort(intPort);
                        server.OnListen += Server_OnListen;
                        server.OnCloseConnections += Server_OnDisconnect;
                        server.OnError += Server_OnError;
                        server.Message += client_Message;
                    }
                    else
                        server.SetPort(intPort);
                    server.Active();
                    connectEnabled = true;
                }
                catch
                {
                    connectEnabled = false;
                }
            }
            else
            {
                System.Windows.MessageBox.Show(ml.ml_string(138, "Port error"), ml.ml_string(139, "Attention"), MessageBoxButton.OK, MessageBoxImage.Warning);
                connectEnabled = false;
            }
            return connectEnabled;
        }
        void server_Message(object? sender, MessageEventArgs e)
        {
            OnMessage(e.Message);
        }
        /// <summary>
        /// Only stops a server that is listening; the UI reset and ServerDisconnected event come
        /// through Server_OnDisconnect.
        /// </summary>
        public void ServerDisconnect()
        {
            if (server != null && server.Listening())
                server.Deactive();
        }
        /// <summary>
        /// Runs on a socket thread, so everything is queued to the UI thread, which is also needed
        /// to read User from its text box. The user name is registered on the socket and sent as
        /// "UserName=&lt;name&gt;\r\n" before the UI is locked and subscribers learn of the
        /// connection.
        /// </summary>
        private void Client_OnConnect(System.Net.Sockets.Socket soc)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                client.SetUser(User);
                client.SendText("UserName=" + User + "\r\n");
                SetClientConnected();
                OnClientConnect();
            }));
        }
        private void Client_OnDisconnect()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetClientDisconnected();
                OnClientDisconnect();
            }));
        }
        /// <summary>
        /// A null socket, or an error while the socket is still connected, leaves the UI as it is;
        /// only a dropped socket resets the client controls. No ClientDisconnected event is raised
        /// on this path.
        /// </summary>
        private void Client_OnError(string ErroMessage, System.Net.Sockets.Socket soc, int ErroCode)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (soc != null)
                {
                    if (!soc.Connected)
                    {
                        SetClientDisconnected();
                    }
                }
            }));
        }
        /// <summary>
        /// The null-conditional invoke makes every raise a no-op when nobody subscribed; the event
        /// args carry the live client socket so subscribers can send through it.
        /// </summary>
        protected virtual void OnClientConnect()
        {
            ClientConnected?.Invoke(this, new ClientConnectEventArgs(client));
        }
        protected virtual void OnClientDisconnect()
        {
            ClientDisconnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnServerConnect()
        {
            ServerConnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnServerDisconnect()
        {
            ServerDisconnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnFileConnect()
        {
            FileConnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnFileDisconnect()
        {
            FileDisconnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnSerialConnect()
        {
            SerialConnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnSerialDisconnect()
        {
            SerialDisconnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnWebcamConnect()
        {
            WebcamConnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnWebcamDisconnect()
        {
            WebcamDisconnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnMessage(string message)
        {
            Message?.Invoke(this, new MessageEventArgs(message));
        }
        /// <summary>
        /// The server counts as "connected" once it reports that it is listening; the flag and port
        /// box change on the UI thread.
        /// </summary>
        private void Server_OnListen()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetServerConnected();
                OnServerConnect();
            }));
        }
        private void Server_OnDisconnect()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                SetServerDisconnected();
                OnServerDisconnect();
            }));
        }
        /// <summary>
        /// Mirrors Client_OnError: only a socket that is no longer connected resets the server
        /// controls.
        /// </summary>
        private void Server_OnError(string ErroMessage, System.Net.Sockets.Socket soc, int ErroCode)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (soc != null)
                {
                    if (!soc.Connected)
                    {
                        SetServerDisconnected();
                    }
                }
            }));
        }
        /// <summary>
        /// Raises the same ServerConnected event as OnServerConnect.
        /// </summary>
        protected virtual void OnConnectServer()
        {
            ServerConnected?.Invoke(this, new System.EventArgs());
        }
        protected virtual void OnDisconnectServer()
        {
            ServerDisconnected?.Invoke(this, new System.EventArgs());
        }
        /// <summary>
        /// Writes every connection setting from the current UI state, then commits them in one
        /// SaveRegistryValue call. DatabaseType is stored as index + 1, so no selection saves 0.
        /// ConnectionType is stored as the raw index, and -1 means none.
        /// </summary>
        public void SaveSettings()
        {
            PriroNexConfig.Instance.SetRegistryValue<string>("Server", IP);
            PriroNexConfig.Instance.SetRegistryValue<string>("Port", textBoxPort.Text);
            PriroNexConfig.Instance.SetRegistryValue<string>("ServerPort", textBoxPortServer.Text);
            PriroNexConfig.Instance.SetRegistryValue<string>("User", User);
            PriroNexConfig.Instance.SetRegistryValue<string>("TextFileConnection", textBoxTextFile.Text);
            PriroNexConfig.Instance.SetRegistryValue<string>("DatabaseConnection", textBoxDBConnectionString.Text);
            PriroNexConfig.Instance.SetRegistryValue<int>("DatabaseType", comboBoxDatabaseType.SelectedIndex + 1);
            // Webcam, COM port and baud rate are written only when their combo has a selection, so
            // an empty device list keeps the previously saved name.
            if (comboBoxWebcamType.SelectedItem != null)
                PriroNexConfig.Instance.SetRegistryValue<string>("WebcamName", comboBoxWebcamType.SelectedItem.ToString() ?? "");
            if (comboBoxCOMPort.SelectedItem != null)
            {
                PriroNexConfig.Instance.SetRegistryValue<string>("COMPortName", comboBoxCOMPort.SelectedItem.ToString() ?? "");
                PriroNexConfig.Instance.SetRegistryValue<string>("BaudRate", comboBoxBaudRate.SelectedItem.ToString() ?? "");
            }
            PriroNexConfig.Instance.SetRegistryValue<int>("ConnectionType", comboBoxConnectionType.SelectedIndex);
            PriroNexConfig.Instance.SaveRegistryValue();
        }
        /// <summary>
        /// Selecting all on focus lets a typed octet replace the old value instead of appending to
        /// it.
        /// </summary>
        private void textBoxIP1_GotFocus(object sender, RoutedEventArgs e)
        {
            textBoxIP1.SelectAll();
        }
        private void textBoxIP2_GotFocus(object sender, RoutedEventArgs e)
        {
            textBoxIP2.SelectAll();
        }
        private void textBoxIP3_GotFocus(object sender, RoutedEventArgs e)
        {
            textBoxIP3.SelectAll();
        }
        private void textBoxIP4_GotFocus(object sender, RoutedEventArgs e)
        {
            textBoxIP4.SelectAll();
        }
        public void Connection_Closed(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Toggles the database link. Disconnecting re-enables the connection inputs. On connect,
        /// the table list is split before the call: "Orders; Customers,\"Items\"" becomes Orders,
        /// Customers, Items. The string and type are persisted only when both Connect and
        /// IsConnected agree; SaveSettings then runs whether or not the connect worked.
        /// </summary>
        private void buttonDBConnect_Click(object sender, RoutedEventArgs e)
        {
            if (App.DatabaseView.IsConnected())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    App.DatabaseView.Disconnect();
                    SetEnabled(textBoxDBConnectionString, true);
                    SetEnabled(comboBoxDatabaseType, true);
                    SetEnabled(buttonDBTableConnect, true);
                    this.buttonDBConnect.Content = ml.ml_string(21, "Connect");
                }));
            }
            else
            {
                if (App.DatabaseView.Connect(textBoxDBConnectionString.Text, (DatabaseType)(comboBoxDatabaseType.SelectedIndex + 1), dbTables.Split(['\r', '\n', ';', ',', '"'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()))
                {
                    if (App.DatabaseView.IsConnected())
                    {
                        PriroNexConfig.Instance.SetRegistryValue<string>("DatabaseConnection", textBoxDBConnectionString.Text);
                        PriroNexConfig.Instance.SetRegistryValue<int>("DatabaseType", comboBoxDatabaseType.SelectedIndex + 1);
                        PriroNexConfig.Instance.SaveRegistryValue();
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SetEnabled(textBoxDBConnectionString, false);
                            SetEnabled(comboBoxDatabaseType, false);
                            SetEnabled(buttonDBTableConnect, false);
                            this.buttonDBConnect.Content = ml.ml_string(136, "Disconnect");
                        }));
                    }
                }
                SaveSettings();
            }
        }
        /// <summary>
        /// Toggles the text-file source using the stored path. The TextView is created once and
        /// reused, and a failed Connect leaves the button unchanged. The disconnect runs inside the
        /// dispatcher callback, so FileDisconnected is raised right after TextView.Disconnect.
        /// </summary>
        private void buttonTextFileConnect_Click(object sender, RoutedEventArgs e)
        {
            if (textViewPath != null)
            {
                if (textView == null || !textView.IsConnected())
                {
                    if (textView == null)
                        textView = new TextView();
                    if (textView.Connect(textViewPath))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SetEnabled(textBoxTextFile, false);
                            this.buttonTextFileConnect.Content = ml.ml_string(136, "Disconnect");
                            OnFileConnect();
                        }));
                    }
                    SaveSettings();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        textView.Disconnect();
                        SetEnabled(textBoxTextFile, true);
                        this.buttonTextFileConnect.Content = ml.ml_string(21, "Connect");
                        OnFileDisconnect();
                    }));
                }
            }
        }
        /// <summary>
        /// Rebuilds the webcam list. The prior selection is restored when an equal string is still
        /// listed; otherwise the first device is chosen, and an empty list leaves nothing selected.
        /// </summary>
        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = comboBoxWebcamType.SelectedItem;
            string[] videoDevices = App.videoGrabber.VideoDevices.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
            comboBoxWebcamType.Items.Clear();
            foreach (string videoDevice in videoDevices)
            {
                comboBoxWebcamType.Items.Add(videoDevice);
            }
            if (comboBoxWebcamType.Items.Count != 0)
            {
                if (selectedItem != null && comboBoxWebcamType.Items.IndexOf(selectedItem) != -1)
                    comboBoxWebcamType.SelectedItem = selectedItem;
                else
                    comboBoxWebcamType.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Toggles the webcam preview based on the grabber's current state. Stopping also switches
        /// every play window's webcam off. Starting uses the combo index as the device index, which
        /// works because the combo is filled from VideoDevices in the same order.
        /// </summary>
        private void ButtonStartPreview_Click(object sender, RoutedEventArgs e)
        {
            if (App.videoGrabber.CurrentState == TCurrentState.cs_Preview)
            {
                buttonStartPreview.Content = ml.ml_string(16, "Start");
                comboBoxWebcamType.IsEnabled = true;
                App.videoGrabber.StopPreview();
                for (int i = 0; i < App.PlayWindowList.Count; i++)
                {
                    App.PlayWindowList[i].SetWebcamOff();
                }
                OnWebcamDisconnect();
            }
            else
            {
                comboBoxWebcamType.IsEnabled = false;
                buttonStartPreview.Content = ml.ml_string(280, "Stop");
                App.videoGrabber.VideoDevice = comboBoxWebcamType.SelectedIndex;
                // The focus control is set to its default value with the automatic flag on.
                App.videoGrabber.SetCameraControl(TCameraControl.cc_Focus, true, false, App.videoGrabber.CameraControlDefault(TCameraControl.cc_Focus));
                if (App.PlayWindowList.Count != 0)
                {
                    // The capture size is matched to the first play window. For example, a
                    // 1280x720 default becomes the nearest supported size, formatted as "WxH" and
                    // turned into the grabber's size index.
                    App.videoGrabber.GetNearestVideoSize(App.PlayWindowList[0].DefaultWidth, App.PlayWindowList[0].DefaultHeight, out int Width, out int Height);
                    App.videoGrabber.VideoSize = App.videoGrabber.VideoSizeIndex(Width.ToString() + "x" + Height.ToString());
                }
                App.videoGrabber.StartPreview();
                OnWebcamConnect();
            }
        }
        /// <summary>
        /// Opens the device settings dialog, then waits for a helper process found by name to exit.
        /// It pumps messages between one-second sleeps so the window stays responsive. A running
        /// preview is then stopped and restarted so the new settings take effect.
        /// </summary>
        private void buttonSetting_Click(object sender, RoutedEventArgs e)
        {
            App.videoGrabber.ShowDialog(TDialog.dlg_VideoDevice);
            GenericFunctions.DoEvents();
            System.Threading.Thread.Sleep(1000);
            // The process array is captured once; HasExited is re-read on each pass, so the loop
            // ends when that first instance exits, even if other instances start.
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName("LogiDPPApp");
            if (proc.Length != 0 && !proc[0].HasExited)
            {
                proc[0].WaitForInputIdle();
            }
            while (proc.Length != 0 && !proc[0].HasExited)
            {
                GenericFunctions.DoEvents();
                System.Threading.Thread.Sleep(1000);
            }
            if (App.videoGrabber.CurrentState == TCurrentState.cs_Preview)
            {
                App.videoGrabber.StopPreview();
                App.videoGrabber.StartPreview();
            }
        }
        private void textBoxDBRefresh_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Enter commits the polling time. Non-numeric or empty input sets 0 and clears the box,
        /// matching how the constructor shows 0 as empty.
        /// </summary>
        private void textBoxDBRefresh_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (int.TryParse(textBoxDBRefresh.Text, out int value))
                    App.DatabaseView.GlobalPollingTime = value;
                else
                {
                    App.DatabaseView.GlobalPollingTime = 0;
                    textBoxDBRefresh.Text = "";
                }
            }
        }
        /// <summary>
        /// Applies the same commit rule when focus leaves, so the value is not lost if the user
        /// tabs away without pressing Enter.
        /// </summary>
        private void textBoxDBRefresh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(textBoxDBRefresh.Text, out int value))
                App.DatabaseView.GlobalPollingTime = value;
            else
            {
                App.DatabaseView.GlobalPollingTime = 0;
                textBoxDBRefresh.Text = "";
            }
        }
        /// <summary>
        /// Puts the chosen file path into the value of the "Data Source" key, or of the first
        /// "Database" key when there is no Data Source. Everything between '=' and the next ';' (or
        /// the end) is replaced, surrounding spaces included.
        /// </summary>
        private void BrowseDatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Database files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string str = textBoxDBConnectionString.Text;
                if (str.Contains("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Traced on "Provider = P; Data Source = ; Mode = Read" with C:\a.xlsx:
                        // the text between '=' and ';' (" ") is removed, giving "Provider = P;
                        // Data Source =C:\a.xlsx; Mode = Read". A missing '=' leaves the text
                        // unchanged.
                        int index = str.IndexOf("Data Source", StringComparison.OrdinalIgnoreCase) + "Data Source".Length;
                        int indexEqual = str.IndexOf("=", index);
                        int indexSeparator = str.IndexOf(";", indexEqual);
                        if (indexEqual == -1)
                            return;
                        if (indexSeparator == -1)
                            indexSeparator = str.Length;
                        str = str.Remove(indexEqual + 1, indexSeparator - indexEqual - 1);
                        str = str.Insert(indexEqual + 1, openFileDialog.FileName);
                        textBoxDBConnectionString.Text = str;
                    }
                    catch
                    {
                    }
                }
                else if (str.Contains("Database", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // Reached for strings such as the MySql template, where "Database = ;"
                        // becomes "Database =<path>;".
                        int index = str.IndexOf("Database", StringComparison.OrdinalIgnoreCase) + "Database".Length;
                        int indexEqual = str.IndexOf("=", index);
                        int indexSeparator = str.IndexOf(";", indexEqual);
                        if (indexEqual == -1)
                            return;
                        if (indexSeparator == -1)
                            indexSeparator = str.Length;
                        str = str.Remove(indexEqual + 1, indexSeparator - indexEqual - 1);
                        str = str.Insert(indexEqual + 1, openFileDialog.FileName);
                        textBoxDBConnectionString.Text = str;
                    }
                    catch
                    {
                    }
                }
            }
        }
        private void BrowseFileButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = ml.ml_string(513, "Data files (*.txt,*.csv,*.xls,*.xlsx)|*.txt;*.csv;*.xls;*.xlsx");
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Updates the field as well as the box, since the file connect handlers read the
                // field.
                textBoxTextFile.Text = textViewPath = openFileDialog.FileName;
            }
        }
        /// <summary>
        /// After construction, each type change asks before replacing the connection string with a
        /// template for the new type. Answering No returns early: the combo keeps the new type, but
        /// the browse button and string stay as they were.
        /// </summary>
        private void comboBoxDatabaseType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!inizialized)
                return;
            if (System.Windows.MessageBox.Show(ml.ml_string(657, "Change connection string?"), string.Empty, MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            switch ((DatabaseType)(comboBoxDatabaseType.SelectedIndex + 1))
            {
                case DatabaseType.OleDB:
                case DatabaseType.Excel:
                case DatabaseType.CSV:
                    buttonBrowseDatabase.Visibility = Visibility.Visible;
                    break;
                default:
                    buttonBrowseDatabase.Visibility = Visibility.Hidden;
                    break;
            }
            if (comboBoxDatabaseType.SelectedIndex + 1 != (int)DatabaseType.SqlServer)
                buttonDBTableConnect.Visibility = Visibility.Hidden;
            else
                buttonDBTableConnect.Visibility = Visibility.Hidden;
            switch ((DatabaseType)(comboBoxDatabaseType.SelectedIndex + 1))
            {
                case DatabaseType.Excel:
                case DatabaseType.CSV:
                    textBoxDBConnectionString.Text = "Provider = Microsoft.ACE.OLEDB.12.0; Data Source = ; Jet OLEDB:Database Password = ; Persist Security Info = False; Mode = Read";
                    break;
                case DatabaseType.OleDB:
                    textBoxDBConnectionString.Text = "Data Source =";
                    break;
                case DatabaseType.SqlServer:
                    textBoxDBConnectionString.Text = "Data Source = ; Persist Security Info = False; MultipleActiveResultSets = True";
                    break;
                case DatabaseType.MySql:
                    textBoxDBConnectionString.Text = "Server = 127.0.0.1; Database = ; Uid = root; Pwd = ;";
                    break;
            }
        }
        private void SerialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
        }
        /// <summary>
        /// Index 0 is the "NO SERIAL" placeholder, so nothing happens without a real port. The
        /// button text and event are chosen from the port's actual state afterwards. A failed
        /// connect therefore shows "Connect" and raises SerialDisconnected.
        /// </summary>
        private void buttonSerialPortConnect_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxCOMPort.SelectedIndex <= 0)
                return;
            if (!serialPort.IsConnected())
            {
                serialPort.Connect(comboBoxCOMPort.SelectedItem.ToString(), comboBoxBaudRate.SelectedItem.ToString());
                SaveSettings();
            }
            else
            {
                serialPort.Disconnect();
            }
            if (!serialPort.IsConnected())
            {
                buttonSerialPortConnect.Content = ml.ml_string(21, "Connect");
                OnSerialDisconnect();
            }
            else
            {
                buttonSerialPortConnect.Content = ml.ml_string(136, "Disconnect");
                OnSerialConnect();
            }
            // The port list cannot be refreshed while connected, since rebuilding it would change
            // the selection under an open port.
            buttonSerialPortRefresh.IsEnabled = !serialPort.IsConnected();
        }
        /// <summary>
        /// Rebuilds the port list with the placeholder first and reselects the previous port by
        /// name. If that port is gone, the placeholder is selected.
        /// </summary>
        private void buttonSerialPortRefresh_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = comboBoxCOMPort.SelectedItem.ToString();
            comboBoxCOMPort.Items.Clear();
            comboBoxCOMPort.Items.Add(ml.ml_string(728, "NO SERIAL"));
            foreach (var port in System.IO.Ports.SerialPort.GetPortNames())
            {
                {
                    comboBoxCOMPort.Items.Add(port);
                    if (port == selectedItem)
                        comboBoxCOMPort.SelectedIndex = comboBoxCOMPort.Items.Count - 1;
                }
            }
            if (comboBoxCOMPort.SelectedIndex == -1 && comboBoxCOMPort.Items.Count != 0)
                comboBoxCOMPort.SelectedIndex = 0;
        }
        /// <summary>
        /// Edits the table list in a modal box owned by the main window. The result is persisted at
        /// once and used by the next database connect.
        /// </summary>
        private void buttonDBTableConnect_Click(object sender, RoutedEventArgs e)
        {
            InputBox inputBox = new InputBox(string.Empty, "Insert the tables names", dbTables, true);
            inputBox.Owner = System.Windows.Application.Current.MainWindow;
            if (inputBox.ShowDialog() == true)
            {
                dbTables = inputBox.Text;
                PriroNexConfig.Instance.SetRegistryValue<string>("DBTables", dbTables);
                PriroNexConfig.Instance.SaveRegistryValue();
            }
        }
        /// <summary>
        /// Toggles the TCP server; settings are saved after every start attempt, and the stop is
        /// confirmed through Server_OnDisconnect.
        /// </summary>
        private void buttonServerConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!serverConnected)
            {
                string port = textBoxPortServer.Text;
                if (!ServerConnect(port))
                    System.Windows.MessageBox.Show(ml.ml_string(135, "Connection error"));
                SaveSettings();
            }
            else
            {
                ServerDisconnect();
            }
        }
        /// <summary>
        /// Shows exactly one group box per connection type: 0 TCP client, 1 file, 2 database, 3
        /// serial, 4 webcam, 5 TCP server. Any other index leaves visibility unchanged.
        /// </summary>
        private void comboBoxConnectionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!inizialized)
                return;
            switch (comboBoxConnectionType.SelectedIndex)
            {
                case 0:
                    groupBoxTcpClientConnection.Visibility = Visibility.Visible;
                    groupBoxFileConnection.Visibility = Visibility.Collapsed;
                    groupBoxDatabaseConnection.Visibility = Visibility.Collapsed;
                    groupBoxSerialConnection.Visibility = Visibility.Collapsed;
                    groupBoxWebcamConnection.Visibility = Visibility.Collapsed;
                    groupBoxTcpServerConnection.Visibility = Visibility.Collapsed;
                    break;
                case 1:
                    groupBoxTcpClientConnection.Visibility = Visibility.Collapsed;
                    groupBoxFileConnection.Visibility = Visibility.Visible;
                    groupBoxDatabaseConnection.Visibility = Visibility.Collapsed;
                    groupBoxSerialConnection.Visibility = Visibility.Collapsed;
                    groupBoxWebcamConnection.Visibility = Visibility.Collapsed;
                    groupBoxTcpServerConnection.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    groupBoxTcpClientConnection.Visibility = Visibility.Collapsed;
                    groupBoxFileConnection.Visibility = Visibility.Collapsed;
                    groupBoxDatabaseConnection.Visibility = Visibility.Visible;
                    groupBoxSerialConnection.Visibility = Visibility.Collapsed;
                    groupBoxWebcamConnection.Visibility = Visibility.Collapsed;
                    groupBoxTcpServerConnection.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    groupBoxTcpClientConnection.Visibility = Visibility.Collapsed;
                    groupBoxFileConnection.Visibility = Visibility.Collapsed;
                    groupBoxDatabaseConnection.Visibility = Visibility.Collapsed;
                    groupBoxSerialConnection.Visibility = Visibility.Visible;
                    groupBoxWebcamConnection.Visibility = Visibility.Collapsed;
                    groupBoxTcpServerConnection.Visibility = Visibility.Collapsed;
                    break;
                case 4:
                    groupBoxTcpClientConnection.Visibility = Visibility.Collapsed;
                    groupBoxFileConnection.Visibility = Visibility.Collapsed;
                    groupBoxDatabaseConnection.Visibility = Visibility.Collapsed;
                    groupBoxSerialConnection.Visibility = Visibility.Collapsed;
                    groupBoxWebcamConnection.Visibility = Visibility.Visible;
                    groupBoxTcpServerConnection.Visibility = Visibility.Collapsed;
                    break;
                case 5:
                    groupBoxTcpClientConnection.Visibility = Visibility.Collapsed;
                    groupBoxFileConnection.Visibility = Visibility.Collapsed;
                    groupBoxDatabaseConnection.Visibility = Visibility.Collapsed;
                    groupBoxSerialConnection.Visibility = Visibility.Collapsed;
                    groupBoxWebcamConnection.Visibility = Visibility.Collapsed;
                    groupBoxTcpServerConnection.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Tries every configured channel that is not already open: client, file, database, serial,
        /// then server. Failures show no "Connection error" box, and the webcam is not started. A
        /// single SaveSettings runs at the end.
        /// </summary>
        private void buttonConnectAll_Click(object sender, RoutedEventArgs e)
        {
            if (!clientConnected)
            {
                string ip = textBoxIP1.Text + "." + textBoxIP2.Text + "." + textBoxIP3.Text + "." + textBoxIP4.Text;
                string port = textBoxPort.Text;
                // The client is skipped when all octets are blank ("..." reduces to empty) or the
                // port box is empty. A partly filled address still goes through IsValidIPAddress
                // and can show its error box.
                if (ip.Replace(".", "").Trim() != string.Empty)
                {
                    if (port != "" && IsValidIPAddress(ip))
                        ClientConnect(ip, port);
                }
            }
            if (textViewPath != null)
            {
                if (textView == null || !textView.IsConnected())
                {
                    if (textView == null)
                        textView = new TextView();
                    if (textView.Connect(textViewPath))
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SetEnabled(textBoxTextFile, false);
                            this.buttonTextFileConnect.Content = ml.ml_string(136, "Disconnect");
                            OnFileConnect();
                        }));
                    }
                }
            }
            if (!App.DatabaseView.IsConnected() && textBoxDBConnectionString.Text != "")
            {
                if (App.DatabaseView.Connect(textBoxDBConnectionString.Text, (DatabaseType)(comboBoxDatabaseType.SelectedIndex + 1), dbTables.Split(['\r', '\n', ';', ',', '"'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()))
                {
                    if (App.DatabaseView.IsConnected())
                    {
                        PriroNexConfig.Instance.SetRegistryValue<string>("DatabaseConnection", textBoxDBConnectionString.Text);
                        PriroNexConfig.Instance.SetRegistryValue<int>("DatabaseType", comboBoxDatabaseType.SelectedIndex + 1);
                        PriroNexConfig.Instance.SaveRegistryValue();
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SetEnabled(textBoxDBConnectionString, false);
                            SetEnabled(comboBoxDatabaseType, false);
                            SetEnabled(buttonDBTableConnect, false);
                            this.buttonDBConnect.Content = ml.ml_string(136, "Disconnect");
                        }));
                    }
                }
            }
            // Unlike the serial button handler, this only connects; an already open port or the
            // placeholder selection is skipped.
            if (!serialPort.IsConnected() && comboBoxCOMPort.SelectedIndex > 0)
            {
                serialPort.Connect(comboBoxCOMPort.SelectedItem.ToString(), comboBoxBaudRate.SelectedItem.ToString());
                if (!serialPort.IsConnected())
                {
                    buttonSerialPortConnect.Content = ml.ml_string(21, "Connect");
                    OnSerialDisconnect();
                }
                else
                {
                    buttonSerialPortConnect.Content = ml.ml_string(136, "Disconnect");
                    OnSerialConnect();
                }
                buttonSerialPortRefresh.IsEnabled = !serialPort.IsConnected();
            }
            // The server is started only when a server port was entered; ServerConnect still shows
            // its own warning for a non-numeric or out-of-range port.
            if (!serverConnected && textBoxPortServer.Text != "")
            {
                string port = textBoxPortServer.Text;
                ServerConnect(port);
            }
            SaveSettings();
        }

        /// <summary>
        /// Runs after the constructor has set inizialized, so this assignment goes through
        /// comboBoxConnectionType_SelectionChanged and shows the matching group box. A saved -1 (no
        /// selection) maps to the first type.
        /// </summary>
        private void Connection_Loaded(object sender, RoutedEventArgs e)
        {
            if (PriroNexConfig.Instance.GetRegistryValue<int>("ConnectionType") != -1)
                comboBoxConnectionType.SelectedIndex = PriroNexConfig.Instance.GetRegistryValue<int>("ConnectionType");
            else
                comboBoxConnectionType.SelectedIndex = 0;
        }
    }
}
