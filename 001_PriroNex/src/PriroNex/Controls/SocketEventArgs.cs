using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace PriroNex.Controls
{
    public class StringReceivedEventArgs : EventArgs
    {
        public String Data;
        public List<String> Datas;
        public StringReceivedEventArgs(String data, List<String> datas)
        {
            Data = data;
            Datas = datas;
        }
    }

    public class ClientConnectEventArgs : EventArgs
    {
        private CClientSocket _client;
       
        public ClientConnectEventArgs(CClientSocket client)
        {
            _client = client;
        }

        public CClientSocket Client
        {
            get
            {
                return _client;
            }
        }
    }

    public class MessageEventArgs: EventArgs
    {
        private string _message;

        public MessageEventArgs(string message)
        {
            _message = message;
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
