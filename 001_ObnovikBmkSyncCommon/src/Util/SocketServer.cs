/*
 * Runs a loopback TCP listener that reads UTF-8 text lines from any number of local clients. Each
 * nonblank line is stripped of its bracket and quote framing and passed to the callback given at
 * construction. One background thread accepts connections, and each connection gets its own
 * background reader thread. The shared _State field decides whether accepting continues and
 * whether a received line is passed on or dropped. Construct the server, read Port to tell clients
 * where to connect, then call Start; Close ends accepting.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 监视服务器的状态
    /// </summary>
    public enum SocketServerState
    {
        Created,
        Running,
        /// <summary>
        /// Set by Suspend: connections stay open and lines are still read, but they are discarded
        /// rather than queued.
        /// </summary>
        Bebreak,
        Closed
    }

    /// <summary>
    /// 本地监视服务器：在127.0.0.1上接收插件发来的消息（每行一条），交给回调处理；暂停中的消息被丢弃
    /// </summary>
    public class SocketServer
    {
        private Socket _Socket;
        private Action<string> _OnMessage;
        private SocketServerState _State = SocketServerState.Created;

        /// <summary>
        /// 构造时就绑定本机的空闲端口，Start之前即可取得Port
        /// </summary>
        public SocketServer(Action<string> onMessage)
        {
            _OnMessage = onMessage;
            _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Port 0 lets the OS pick a free port, which is why Port is valid before Start.
            _Socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        }

        public int Port
        {
            get { return ((IPEndPoint)_Socket.LocalEndPoint).Port; }
        }

        public SocketServerState State
        {
            get { return _State; }
        }

        public void Start()
        {
            // Allows a backlog of 10 connections that have arrived but not yet been taken by
            // Accept.
            _Socket.Listen(10);
            _State = SocketServerState.Running;
            Thread acceptThread = new Thread(Accept);
            // Background threads do not keep the process alive once its foreground threads end.
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public void Suspend()
        {
            _State = SocketServerState.Bebreak;
        }

        public void Resume()
        {
            _State = SocketServerState.Running;
        }

        public void Close()
        {
            _State = SocketServerState.Closed;
            // Closing the socket makes the blocking Accept throw. The state is set first, so
            // Accept treats that exception as shutdown, logs nothing and leaves its loop.
            _Socket.Close();
        }

        private void Accept()
        {
            while (_State != SocketServerState.Closed)
            {
                try
                {
                    Socket client = _Socket.Accept();
                    Thread receiveThread = new Thread(Receive);
                    receiveThread.IsBackground = true;
                    receiveThread.Start(client);
                }
                catch (Exception ex)
                {
                    if (_State != SocketServerState.Closed)
                    {
                        Logger.GetRoot().Error("监视服务器接收连接时发生错误.", ex);
                    }
                }
            }
        }

        private void Receive(object client)
        {
            using (Socket socket = (Socket)client)
            using (StreamReader reader = new StreamReader(new NetworkStream(socket), Encoding.UTF8))
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // 去掉["…"]之类的外框，只留 1001","42 这样的内容
                        string msg = line.Trim().TrimStart('[').TrimEnd(']').Trim('"');
                        if (msg.Length == 0 || _State != SocketServerState.Running)
                        {
                            continue;
                        }
                        try
                        {
                            // A throwing callback is logged, and the connection goes on reading
                            // the next line.
                            _OnMessage(msg);
                        }
                        catch (Exception ex)
                        {
                            Logger.GetRoot().Error("监视服务器处理消息时发生错误.[" + msg + "]", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Warn("监视服务器接收消息时发生错误.", ex);
                }
            }
        }
    }
}
