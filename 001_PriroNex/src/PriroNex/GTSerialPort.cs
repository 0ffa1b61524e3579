using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace PriroNex
{
    /// <summary>
    /// The serial-port data input: the lines it receives are framed like the socket ones ("\r\n" lines,
    /// "user:$START...#$#..." records, 31-char ReiPro records) and handed to DataElab.
    /// </summary>
    public class GTSerialPort
    {
        private const string SEPARATOR_CHAR = "#$#";
        private readonly DataElab dataElab = new DataElab();
        private SerialPort port;
        private string oldText = string.Empty;

        public bool IsConnected() => port != null && port.IsOpen;

        public bool Connect(string portName, string baudRate)
        {
            Disconnect();
            try
            {
                port = new SerialPort(portName, int.Parse(baudRate), Parity.None, 8, StopBits.One) { Encoding = Encoding.GetEncoding(CClientSocket.GetACP()) };
                port.DataReceived += Port_DataReceived;
                port.Open();
            }
            catch (Exception)
            {
                port = null;
            }
            return IsConnected();
        }

        public void Disconnect()
        {
            if (port == null)
                return;
            port.DataReceived -= Port_DataReceived;
            port.Close();
            port.Dispose();
            port = null;
            oldText = string.Empty;
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serialPort = (SerialPort)sender;
            string data = oldText + serialPort.ReadExisting();
            bool completed = data.EndsWith("\r\n");
            List<string> messages = new List<string>(data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            oldText = string.Empty;
            if (!completed && messages.Count > 0)
            {
                oldText = messages[messages.Count - 1];
                messages.RemoveAt(messages.Count - 1);
            }
            foreach (string message in messages)
            {
                try
                {
                    if (message.StartsWith("\u0014", StringComparison.Ordinal) && message.Length == 31)
                    {
                        dataElab.ElabDataReiPro(message);
                        continue;
                    }
                    int pos = message.IndexOf(':');
                    if (pos == -1)
                        continue;
                    string destUtente = message.Substring(pos + 1);
                    if (destUtente.StartsWith("$START"))
                        dataElab.ElabData(destUtente, new List<string>(destUtente.Split(new string[] { SEPARATOR_CHAR }, StringSplitOptions.None)));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
