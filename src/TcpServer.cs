/*
 * Single-connection TCP server device. Open listens on all local addresses at ListenPort, 9981
 * unless set, and posts one accept. An accepted client becomes mConn, and its receive loop feeds
 * AddReadData. No further accept is posted until that client disconnects or fails; then AcceptNext
 * closes it and listens again. Write sends to the current client only.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace DataCollection
{
    internal class TcpServer : StreamDevice
    {
        public void ClientAccepted(IAsyncResult ar)
        {
            var listener = ar.AsyncState as Socket;
            try
            {
                if (listener != null)
                {
                    // If EndAccept or BeginReceive throws a SocketException, the current
                    // connection is closed and a new accept posted. Other exceptions, such as the
                    // listener having been closed, end the accept loop silently.
                    Socket client = listener.EndAccept(ar);
                    // Only one client is served at a time; further connections wait in the listen
                    // backlog of 10.
                    mConn = client;
                    client.BeginReceive(mBuffer, 0, mBuffer.Length, SocketFlags.None, ReceiveMessage, client);
                }
            }
            catch (SocketException)
            {
                //接受或开始接收失败：丢弃这个连接
                AcceptNext(mConn);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public override void Close()
        {
            // The client is shut down first, then the listener; a pending accept callback then
            // fails and the loop stops.
            if (mConn != null)
            {
                mConn.Shutdown(SocketShutdown.Both);
                mConn.Close();
                mConn = null;
            }

            mSocket.Close();
        }

        public override void Open()
        {
            // Allocated on each Open, so BufferSize must be set beforehand.
            mBuffer = new byte[mBufferSize];
            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mSocket.Bind(new IPEndPoint(IPAddress.Any, mPort));
            mSocket.Listen(10);
            mSocket.BeginAccept(ClientAccepted, mSocket);
        }

        public void ReceiveMessage(IAsyncResult ar)
        {
            var client = ar.AsyncState as Socket;
            if (client != null)
            {
                int buflen = 0;
                try
                {
                    buflen = client.EndReceive(ar);
                }
                catch (Exception)
                {
                    // 连接被重置或已关闭
                }

                // A positive count is copied out before re-arming because mBuffer is reused. Zero,
                // from a clean close or a swallowed error, restarts accepting only if this socket
                // is still the current client.
                if (buflen > 0)
                {
                    var data = new byte[buflen];
                    Array.Copy(mBuffer, 0, data, 0, buflen);
                    AddReadData(data);

                    client.BeginReceive(mBuffer, 0, mBuffer.Length, SocketFlags.None, ReceiveMessage, client);
                }
                else if (mConn == client)
                {
                    //客户端已断开
                    AcceptNext(client);
                }
            }
        }

        //关闭这个客户端，等待下一个客户端
        private void AcceptNext(Socket client)
        {
            // Cleared before closing, so Write throws its own exception instead of sending to a
            // closed socket.
            mConn = null;
            client?.Close();
            try
            {
                // An ObjectDisposedException here means the listener was closed, and accepting
                // stops.
                mSocket.BeginAccept(ClientAccepted, mSocket);
            }
            catch (ObjectDisposedException)
            {
                // 服务器已关闭
            }
        }

        public override void Write(byte[] msg)
        {
            // Writing before any client connects, or between clients, throws.
            if (mConn == null)
                throw new Exception("Connection does not exist");
            mConn.BeginSend(msg, 0, msg.Length, SocketFlags.None, null, null);
        }

        #region 属性

        public override string Type
        {
            get { return "TcpServer"; }
        }

        public int ListenPort
        {
            get { return mPort; }
            set { mPort = value; }
        }

        public int BufferSize
        {
            get { return mBufferSize; }
            set { mBufferSize = value; }
        }

        #endregion

        #region 数据成员

        private int mPort = 9981;
        private int mBufferSize = 1024;
        private byte[] mBuffer;
        private Socket mSocket;
        private Socket mConn;

        #endregion
    }
}
