/*
 * Talks to a control pipe server over a named pipe: either the fixed service pipe or the
 * application pipe of the caller's own session, chosen and connected in the constructor. Each
 * public request locks the pipe stream, builds its payload and goes through SendData. SendData
 * writes a big-endian message id, a big-endian payload length and the payload, flushes, then reads
 * a return code in CheckRetCode before any reply is read. Strings go both ways as a big-endian
 * length followed by UTF-8 bytes. A failure code carries an error string, which is kept in
 * LastError and thrown.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;

namespace Torteza.Services.LocalHostControl
{
    class PipeServerControl
    {
        private static readonly ILogger Logger = LogManager.GetLogger(nameof(PipeServerControl));
        private BinaryReader _reader;
        private BinaryWriter _writer;
        private NamedPipeClientStream _gate;
        string _lastError = string.Empty;
        private int CONNECT_TIMEOUT = 10000;
        private int TIMEOUT = 10000;

        private bool _forService;

        public PipeServerControl(bool forService = false)
        {
            _forService = forService;
            string pipeName;
            if (forService)
            {
                pipeName = "torteza_Service_Control";
            }
            else
            {
                // The application pipe name ends in the session id of this process, so in session
                // 1 it is the prefix followed by 1, and each session's application gets its own
                // pipe.
                uint sessionId = ProcessSessionId();
                pipeName = "torteza_Application_Control_On_Session_" + sessionId;
            }
            // The impersonation level lets the pipe server act with this client's identity. The
            // server name "." means the local machine.
            _gate = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None,
                    System.Security.Principal.TokenImpersonationLevel.Impersonation);  
            lock (_gate)
            {
                try
                {
                    _gate.Connect(CONNECT_TIMEOUT);
                }
                catch (TimeoutException)
                {
                    throw new Exception("Can't connect to pipe " + pipeName + ", timeout");
                }
                catch (Exception ex)
                {
                    throw new Exception("Can't connect to pipe " + pipeName + " : " + ex.Message);
                }
                Logger.Debug("Pipe " + pipeName + " connected");
                // Reader and writer share the one stream and are created only after a successful
                // connect. Every request writes through _writer and reads its reply through
                // _reader.
                _writer = new BinaryWriter(_gate);
                _reader = new BinaryReader(_gate);
            }
        }


        public bool IsConnected => _gate.IsConnected;

        public string LastError => _lastError;

        public string GetServerInfo()
        {            
            // The reply is read inside the same lock as the request, so no other thread can send
            // between this request and its reply.
            lock (_gate)
            {
                SendMessage(17);
                return ReadUTF8();
            }
        }

        public string GetConnectionHistory()
        {
            lock (_gate)
            {
                SendMessage(25);
                return ReadUTF8();
            }
        }

        public List<RfbClientInfo> GetClientsList()
        {
            var list = new List<RfbClientInfo>();

            lock (_gate)
            {
                SendMessage(4);

                // The reply is a big-endian client count followed by that many pairs of id and
                // UTF-8 peer address. A count of 0 gives an empty list.
                uint num = ReadUInt32();
                for (int i = 0; i < num; i++)
                {
                    uint id = ReadUInt32();
                    string peerAddr = ReadUTF8();

                    var tmp = new RfbClientInfo(id, peerAddr);
                    list.Add(tmp);
                }
            }

            return list;
        }

        public void ReloadServerConfig()
        {
            lock (_gate)
            {
                SendMessage(5);
            }
        }

        public void DisconnectAllClients()
        {
            lock (_gate)
            {
                SendMessage(6);
            }
        }

        public void ShutdownTightVnc()
        {
            lock (_gate)
            {
                SendMessage(7);
            }
        }

        public void MakeOutgoingConnection(string connectString, bool viewOnly)
        {
            // The payload is built in a separate memory stream outside the lock. BinaryWriter
            // writes the bool as a single byte after the length-prefixed string.
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            WriteUTF8(bw, connectString);
            bw.Write(viewOnly);

            lock (_gate)
            {
                SendData(8, ms.ToArray());
            }
        }

        public void MakeDispatcherConnection(string connectString, string license, string token, uint connectionId)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            WriteUTF8(bw, connectString);
            WriteUTF8(bw, license);
            WriteUTF8(bw, token);
            WriteUInt32(bw, connectionId);

            lock (_gate)
            {
                try
                {
                    SendData(9, ms.ToArray());
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public void CloseDispatcherConnection()
        {
            var data = new byte[] { 1, 1 };
            lock (_gate)
            {
                SendData(10, data);
            }
        }

        public void SharePrimary()
        {
            lock (_gate)
            {
                SendMessage(32);
            }
        }

        public void ShareDisplay(byte displayNumber)
        {
            var data = new byte[] { displayNumber };
            lock (_gate)
            {
                SendData(33, data);
            }
        }

        public void ShareWindow(string shareWindowName)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            WriteUTF8(bw, shareWindowName);

            lock (_gate)
            {
                SendData(34, ms.ToArray());
            }
        }

        public void ShareRect(Rect rect)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // Edges are sent, not width and height, and the cast cuts each one to a whole number:
            // a Rect at 10,20 sized 100 by 50 sends 10, 20, 110, 70.
            WriteUInt32(bw, (uint)rect.Left);
            WriteUInt32(bw, (uint)rect.Top);
            WriteUInt32(bw, (uint)rect.Right);
            WriteUInt32(bw, (uint)rect.Bottom);

            lock (_gate)
            {
                SendData(35, ms.ToArray());
            }
        }

        public void ShareFull()
        {
            lock (_gate)
            {
                SendMessage(36);
            }
        }

        public void ClearConnectionHistory()
        {
            lock (_gate)
            {
                SendMessage(23);
            }
        }

        public void ClearServerConfig()
        {
            lock (_gate)
            {
                SendMessage(24);
            }
        }

        public void ShareApp(uint procId)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            WriteUInt32(bw, procId);

            lock (_gate)
            {
                SendData(37, ms.ToArray());
            }
        }

        public void SetServerConfig(string config)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            WriteUTF8(bw, config);

            lock (_gate)
            {
                SendData(16, ms.ToArray());
            }
        }

        public string GetServerConfig()
        {             
            lock (_gate)
            {
                SendMessage(18);
                return ReadUTF8();
            }
        }

        public bool GetShowTrayIconFlag()
        {
            lock (_gate)
            {
                SendMessage(20);
                // Unlike the string replies, this reply is one byte read as a bool, where any
                // nonzero value means true.
                return _reader.ReadBoolean();
            }
        }

        public void UpdateTvnControlProcessId(uint processId)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            WriteUInt32(bw, processId);

            lock (_gate)
            {
                SendData(21, ms.ToArray());
            }
        }

        private string ReadUTF8()
        {
            // A length of 0 returns an empty string without reading further. Otherwise exactly
            // that many bytes are asked for, and ReadBytes returns fewer only at the end of the
            // stream.
            uint num = ReadUInt32();
            if (num == 0)
                return "";
            byte[] bytes = _reader.ReadBytes((int)num);
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        private void WriteUTF8(BinaryWriter bw, string str)
        {
            // The length is the UTF-8 byte count, not the character count: "abc" goes out as 00 00
            // 00 03 61 62 63, and a two-byte character adds two to the length.
            byte[] array = Encoding.UTF8.GetBytes(str);
            WriteUInt32(bw, (uint)array.Length);
            bw.Write(array);
        }

        private uint ReadUInt32()
        {
            // Bytes arrive most significant first and are reversed into the little-endian order
            // that BitConverter uses on a little-endian host, so 00 00 00 05 reads as 5. With
            // fewer than four bytes, the message is logged and BitConverter then throws.
            byte[] array = _reader.ReadBytes(4);
            Array.Reverse(array);
            if (array.Length != 4)
                Logger.Debug("can't read UInt32");
            return BitConverter.ToUInt32(array, 0);
        }

        private bool ReadBoolean()
        {
            return _reader.ReadBoolean();
        }

        private byte[] ReadBytes(int n)
        {            
            return _reader.ReadBytes(n);
        }

        private void WriteUInt32(BinaryWriter bw, uint num)
        {
            // This mirrors ReadUInt32: on a little-endian host, 5 becomes 05 00 00 00 and is
            // reversed to 00 00 00 05 before it is written.
            byte[] array = BitConverter.GetBytes(num);
            Array.Reverse(array);
            bw.Write(array);
        }

        private void SendMessage(uint messageId)
        {
            SendData(messageId, null);
        }

        /// <summary>
        /// Every message starts with an eight-byte header. A null payload writes a length of 0, so
        /// SendMessage(5) sends 00 00 00 05 00 00 00 00. The flush before CheckRetCode makes the
        /// server get the whole request before this side blocks waiting for the return code.
        /// </summary>
        private void SendData(uint messageId, byte[] data)
        {
            try
            {
                WriteUInt32(_writer, messageId);
                if (data != null)
                {
                    WriteUInt32(_writer, (uint)data.Length);
                    _writer.Write(data);
                }
                else
                {
                    WriteUInt32(_writer, 0);
                }
                _writer.Flush();
                CheckRetCode(messageId, data);
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown by CheckRetCode, is logged with the pipe it
                // came from and rethrown unchanged.
                Logger.Debug("Error from {0} pipe {1}", _forService?"service":"application", ex.Message);
                throw;
            }
        }

        private void CheckRetCode(uint messageId, byte[] data)
        {
            // Code 0 clears LastError. Code 1 reads an error string, stores it and throws it. Code
            // 2 sends the same message and payload again after Auth. Any other code throws.
            uint retCode = ReadUInt32();
            switch (retCode)
            {
                case 1:
                    string str = ReadUTF8();
                    _lastError = str;
                    throw new Exception(str);
                case 2:
                    Auth(GetPassword());
                    SendData(messageId, data);
                    break;
                case 0:
                    _lastError = string.Empty;
                    break;
                default:
                    throw new Exception("Unknown ret code.");
            }
        }

        private void Auth(string password)
        {
            return;
        }
        
        private string GetPassword()
        {
            return "";
        }
      
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        private static extern uint ProcessIdToSessionId(uint processId, out uint psessionId);
        /// <summary>
        /// Asks ProcessIdToSessionId for the session that holds the current process, and that id
        /// picks the application pipe name.
        /// </summary>
        private static uint ProcessSessionId()
        {
            uint psessionId = 0;
            ProcessIdToSessionId(GetCurrentProcessId(), out psessionId);
            return psessionId;
        }
    }

    /// <summary>
    /// One connected client as GetClientsList builds it: the id and peer address exactly as read
    /// from the pipe.
    /// </summary>
    class RfbClientInfo
    {
        public uint Id;
        public string PeerAddr;

        public RfbClientInfo(uint id, string peerAddr)
        {
            Id = id;
            PeerAddr = peerAddr;
        }
    }
}
