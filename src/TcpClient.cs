/*
 * TCP client stream device. Open connects within 500 ms and starts an asynchronous receive loop,
 * in which each callback copies the received bytes out of the shared buffer, passes them to
 * AddReadData and posts the next receive. Write sends without waiting. Close closes and drops the
 * socket, after which late callbacks do nothing.
 */
using System;
using System.Net.Sockets;

namespace DataCollection
{
    internal class TcpClient : StreamDevice
    {
        public override void Close()
        {
            if (mSocket != null && mSocket.Connected)
                mSocket.Close();

            if (mSocket != null)
                mSocket.Dispose();

            mSocket = null;
        }

        public override void Open()
        {
            // A reopen discards any earlier socket first.
            if (mSocket != null)
                mSocket.Dispose();

            mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            mSocket.ReceiveTimeout = 500;
            // Allocated here, so a BufferSize change takes effect at the next Open.
            mBuffer = new byte[mBufferSize];
            var asyncResult = mSocket.BeginConnect(mServerIp, mServerPort, null, null);
            // The connection attempt gets 500 ms; if it has not completed, the socket is closed
            // and an exception naming the target endpoint is thrown.
            asyncResult.AsyncWaitHandle.WaitOne(500, true);
            if (!asyncResult.IsCompleted)
            {
                mSocket.Close();
                throw new Exception("无法建立Tcp连接: " + mServerIp + ":" + mServerPort);
            }
            // EndConnect rethrows a connection error, such as a refused connection, that completed
            // within the wait.
            mSocket.EndConnect(asyncResult);

            mSocket.BeginReceive(mBuffer, 0, mBuffer.Length, SocketFlags.None, ReceiveMessage, mSocket);
        }

        public void ReceiveMessage(IAsyncResult ar)
        {
            // After Close mSocket is null, so a late callback stops here.
            if (mSocket != null && mSocket.Connected)
            {
                var client = ar.AsyncState as Socket;
                if (client != null)
                {
                    int buflen = 0;
                    try
                    {
                        // On a reset or closed connection the exception is swallowed, buflen stays
                        // 0 and the loop ends.
                        buflen = client.EndReceive(ar);
                    }
                    catch (Exception)
                    {
                        // 连接被重置或已关闭
                    }

                    //收到0字节：对方已关闭连接，不再接收
                    if (buflen > 0)
                    {
                        var data = new byte[buflen];
                        // The copy is needed because the next receive reuses mBuffer.
                        Array.Copy(mBuffer, 0, data, 0, buflen);
                        AddReadData(data);

                        client.BeginReceive(mBuffer, 0, mBuffer.Length, SocketFlags.None, ReceiveMessage, client);
                    }
                }
            }
        }

        public override void Write(byte[] msg)
        {
            // Fire-and-forget: send errors are not observed, and Open must have succeeded first.
            mSocket.BeginSend(msg, 0, msg.Length, SocketFlags.None, null, null);
        }

        #region 属性

        public override string Type
        {
            get { return "TcpClient"; }
        }

        public string ServerIp
        {
            get { return mServerIp; }
            set { mServerIp = value; }
        }

        public int ServerPort
        {
            get { return mServerPort; }
            set { mServerPort = value; }
        }

        public int BufferSize
        {
            get { return mBufferSize; }
            set { mBufferSize = value; }
        }

        #endregion

        private int mServerPort;
        private string mServerIp;
        private int mBufferSize = 1024;
        private byte[] mBuffer;
        private Socket mSocket;
    }
}
