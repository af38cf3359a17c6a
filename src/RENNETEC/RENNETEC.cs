/*
 * Gathers helpers for a Windows Forms program: a TCP client that writes ASCII or raw byte requests
 * and reads replies either as cleaned text or as fixed-length byte blocks, and a file wrapper with
 * Newtonsoft.Json helpers for loading, saving and converting JSON text. It also holds a builder
 * that packs text and positions into framed byte commands ending in a two-byte checksum, and a
 * disposable scope that impersonates given credentials for outbound network access. The types
 * share no state. A JPTcpClient must be opened before any send, read or ReadTimeout use, because
 * each of them goes through the stream that Open creates. Every synchronous sender locks that
 * stream so a request and its reply are not interleaved with another thread's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;

namespace RENNETEC
{
    /// <summary>
    /// Wraps one TcpClient connection to a host and port; the host settings are read only by Open,
    /// so changing them takes effect on the next Open.
    /// </summary>
    public class JPTcpClient
    {
        private TcpClient mSocket;
        private NetworkStream mStream;
        private string mHostIp;
        private int mHostPort;

        public JPTcpClient() { }

        public JPTcpClient(string strIP, int strPort)
        {
            mHostIp = strIP;
            mHostPort = strPort;
        }

        public int CanReadLength()
        {
            // Returns how many received bytes can be read now without blocking; throws
            // NullReferenceException before Open or after Close, because MSocket is null then.
            return MSocket.Available;
        }

        public void Close()
        {
            // The null check and reset make a second Close a no-op.
            if (MSocket != null)
            {
                MSocket.Close();
                MSocket = null;
            }
        }

        public bool Open()
        {
            try
            {
                // This TcpClient constructor connects synchronously, so Open blocks until the
                // connection is made or fails.
                MSocket = new TcpClient(mHostIp, mHostPort);
                mStream = MSocket.GetStream();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message,
                // so Open either returns true or throws; it never returns false.
                throw new Exception(ex.Message);
            }
            return true;
        }

        public byte[] ReadByte(int readLength)
        {
            // Blocks until readLength bytes have arrived, or until ReadTimeout expires. Example:
            // readLength 10 with segments of 6 and 4 bytes takes two passes, with count going 0,
            // 6, 10.
            byte[] dstBytes = new byte[readLength];
            //应答可能分几段到达：读满readLength个字节，对方断开时抛出异常
            for (int count = 0, n; count < readLength; count += n)
                if ((n = mStream.Read(dstBytes, count, readLength - count)) == 0)
                    throw new IOException("连接已断开");
            return dstBytes;
        }

        public async Task<byte[]> ReadByteAsync(int readLength)
        {
            // Async counterpart of ReadByte, with the same fill-until-full loop and the same
            // IOException when the peer closes.
            var dstBytes = new byte[readLength];
            for (int count = 0, n; count < readLength; count += n)
                if ((n = await mStream.ReadAsync(dstBytes, count, readLength - count)) == 0)
                    throw new IOException("连接已断开");
            return dstBytes;
        }

        /// <summary>
        /// Receive data buffer from the server
        /// </summary>
        /// <returns>string type data</returns>
        public string ReceiveData()
        {
            // Takes whatever one Read returns, at most 1024 bytes, so a longer or split reply is
            // cut there; unfilled bytes stay zero, which is why null characters are stripped
            // below.
            Byte[] bytes = new Byte[1024];
            if (mStream.CanRead)
            {
                mStream.Read(bytes, 0, 1024);
                // Bytes above 127 decode as '?' under ASCII.
                string returnData = Encoding.ASCII.GetString(bytes);
                // These Replace calls strip CR, LF, nulls and spaces from anywhere in the text,
                // not only the ends, so "OK 1\r\n" becomes "OK1".
                returnData = returnData.Replace("\r", "");
                returnData = returnData.Replace("\n", "");
                returnData = returnData.Replace("\0", "");
                returnData = returnData.Replace(" ", "");
                return returnData;
            }
            return "";
        }

        public void Send(string data)
        {
            // Locking on the stream serializes this write with the other synchronous senders
            // sharing this client.
            lock (mStream)
            {
                mStream.Flush();
                // Characters outside ASCII are sent as '?'.
                Byte[] bytes = Encoding.ASCII.GetBytes(data);
                mStream.Write(bytes, 0, bytes.Length);
            }
        }

        public void SendByte(byte[] bytes)
        {
            lock (mStream)
            {
                mStream.Flush();
                mStream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Writes, then awaits exactly readLength reply bytes; it takes no lock, so callers must
        /// not run it alongside other requests on this client or the replies can mix.
        /// </summary>
        public async Task<byte[]> SendByteAsync(byte[] bytes, int readLength)
        {
            mStream.Flush();
            mStream.Write(bytes, 0, bytes.Length);
            return await ReadByteAsync(readLength);
        }

        public string SendRequest(string data)
        {
            // The lock covers both write and read, so the reply read belongs to this request.
            lock (mStream)
            {
                try
                {
                    mStream.Flush();
                    Byte[] bytes = Encoding.ASCII.GetBytes(data);
                    mStream.Write(bytes, 0, bytes.Length);
                    Byte[] readBytes = new Byte[1024];
                    // Same single-read, at-most-1024-byte behaviour as ReceiveData.
                    mStream.Read(readBytes, 0, 1024);
                    string returnData = Encoding.ASCII.GetString(readBytes);
                    returnData = returnData.Replace("\r", "");
                    returnData = returnData.Replace("\n", "");
                    returnData = returnData.Replace("\0", "");
                    returnData = returnData.Replace(" ", "");
                    return returnData;
                }
                catch (Exception)
                {
                }
            }
            // Reached only after an exception, so an empty string stands both for a failure and
            // for a reply made only of stripped characters.
            return "";
        }

        /// <summary>
        /// Same exchange as SendRequest without the flush, but exceptions such as a read timeout
        /// reach the caller.
        /// </summary>
        public string SendRequest_j(string data)
        {
            lock (mStream)
            {
                try
                {
                    Byte[] bytes = Encoding.ASCII.GetBytes(data);
                    mStream.Write(bytes, 0, bytes.Length);
                    Byte[] readBytes = new Byte[1024];
                    mStream.Read(readBytes, 0, 1024);
                    string returnData = Encoding.ASCII.GetString(readBytes);
                    returnData = returnData.Replace("\r", "");
                    returnData = returnData.Replace("\n", "");
                    returnData = returnData.Replace("\0", "");
                    returnData = returnData.Replace(" ", "");
                    return returnData;
                }
                finally
                {

                }
            }
        }

        /// <summary>
        /// Reads exactly readLen bytes through ReadByte instead of one 1024-byte read, so a reply
        /// split over several segments is reassembled; the request is encoded with Encoding.Default
        /// rather than ASCII. Example: readLen 8 and the reply "OK 12\r\n\0" return "OK12".
        /// </summary>
        public string SendRequest_j(string data, int readLen)
        {
            lock (mStream)
            {
                try
                {
                    Byte[] bytes = Encoding.Default.GetBytes(data);
                    mStream.Write(bytes, 0, bytes.Length);
                    Byte[] readBytes = ReadByte(readLen);
                    string returnData = Encoding.ASCII.GetString(readBytes);
                    returnData = returnData.Replace("\r", "");
                    returnData = returnData.Replace("\n", "");
                    returnData = returnData.Replace("\0", "");
                    returnData = returnData.Replace(" ", "");
                    return returnData;
                }
                finally
                {

                }
            }
        }

        /// <summary>
        /// Like SendRequest but without the flush or the catch, so failures propagate.
        /// </summary>
        public string SendRequest_noCatch(string data)
        {
            lock (mStream)
            {
                Byte[] bytes = Encoding.ASCII.GetBytes(data);
                mStream.Write(bytes, 0, bytes.Length);
                Byte[] readBytes = new Byte[1024];
                mStream.Read(readBytes, 0, 1024);
                string returnData = Encoding.ASCII.GetString(readBytes);
                returnData = returnData.Replace("\r", "");
                returnData = returnData.Replace("\n", "");
                returnData = returnData.Replace("\0", "");
                returnData = returnData.Replace(" ", "");
                return returnData;
            }
        }

        /// <summary>
        /// Binary exchange that returns exactly readLength reply bytes, or null after any
        /// exception, including a timeout or a closed connection.
        /// </summary>
        public byte[] SendRequest2(byte[] bytes, int readLength)
        {
            lock (mStream)
            {
                try
                {
                    mStream.Flush();
                    mStream.Write(bytes, 0, bytes.Length);
                    return ReadByte(readLength);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        public string HostIp
        {
            get
            {
                return mHostIp;
            }
            set
            {
                mHostIp = value;
            }
        }
        public int HostPort
        {
            get
            {
                return mHostPort;
            }
            set
            {
                mHostPort = value;
            }
        }
        public NetworkStream NetworkStreamObj
        {
            get
            {
                return mStream;
            }
        }
        /// <summary>
        /// In milliseconds; it applies to the synchronous reads here and needs Open first, since
        /// mStream is null until then.
        /// </summary>
        public int ReadTimeout
        {
            get
            {
                return mStream.ReadTimeout;
            }
            set
            {
                mStream.ReadTimeout = value;
            }
        }

        public TcpClient MSocket
        {
            get
            {
                return mSocket;
            }
            set
            {
                mSocket = value;
            }
        }
    }
    /// <summary>
    /// Reads and overwrites one text file in the application's startup folder.
    /// </summary>
    public class JsonFile
    {
        private string filePath;
        public JsonFile() { filePath = Application.StartupPath + "\\paraXML.xml"; }
        public JsonFile(string fileName) { filePath = Application.StartupPath + "\\" + fileName; }
        public string JsonFileLoad()
        {
            // Passing false turns off byte-order-mark detection; a missing file throws.
            StreamReader strReader = new StreamReader(filePath, false);
            string strLine = strReader.ReadToEnd();
            strReader.Close();
            return strLine;
        }
        public void JsonFileSave(string json)
        {
            // false means overwrite, not append; WriteLine adds a trailing newline after the JSON.
            StreamWriter strWriter = new StreamWriter(filePath, false);
            strWriter.WriteLine(json);
            strWriter.Flush();
            strWriter.Close();
        }
    }
    public class JsonHelper
    {
        /// <summary>
        /// The template object only supplies the anonymous type to build; its values are not used.
        /// </summary>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            return JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
        }

        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            StringReader sr = new StringReader(json);
            JsonSerializer serializer = new JsonSerializer();
            return serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>)) as List<T>;
        }

        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            StringReader sr = new StringReader(json);
            JsonSerializer serializer = new JsonSerializer();
            return serializer.Deserialize(new JsonTextReader(sr), typeof(T)) as T;
        }

        /// <summary>
        /// The cast throws InvalidCastException when the top-level JSON is an array or a plain
        /// value rather than an object.
        /// </summary>
        public static JObject GetJObject(string json)
        {
            return (JObject)JsonConvert.DeserializeObject(json);
        }

        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o);
        }
    }
    /// <summary>
    /// 编码机
    /// </summary>
    public class MC_2000T2
    {
        /// <summary>
        /// Fixed seven-byte commands, public for callers; the byte at index 2 holds 7, the array's
        /// own length, as in the built commands.
        /// </summary>
        public byte[] startCarveCmd = { 0x10, 0x02, 0x07, 0x00, 0x38, 0xDB, 0xF9 };
        public byte[] startCarveCmd2 = { 0x10, 0x02, 0x07, 0x00,0x31, 0x4A, 0xD0 };
        /// <summary>
        /// 16-bit checksum over the first len bytes: each byte is fed most significant bit first,
        /// and at each of its 8 steps the top bit of data xor checksum decides whether 0x810 is
        /// mixed in before the shift and bit 0 set; the ushort casts drop bits beyond 16.
        /// </summary>
        private ushort CalcularCRC(byte[] data, int len)
        {
            ushort wCRC = 0;
            for (int i = 0; i < len; i++)
            {
                if (wCRC == 0 && data[i] == 0)
                {
                    wCRC = 0;
                }
                else
                {
                    ushort wTemp = (ushort)(data[i] << 8);
                    for (byte j = 0; j < 8; j++)
                    {
                        if (((wTemp ^ wCRC) & 0x8000) > 0)
                        {
                            wCRC = (ushort)(((wCRC ^ 0x810) << 1) | 0x1);
                        }
                        else
                        {
                            wCRC <<= 1;
                        }
                        wTemp <<= 1;
                    }
                }
            }
            return wCRC;
        }
        /// <summary>
        /// Frames one text value twice, once after each fixed block, and closes with the end block.
        /// </summary>
        public  byte[] GenCodeAndChar(string value)
        {
            // Non-ASCII characters become '?', keeping one byte per character so the length
            // arithmetic holds.
            byte[] valueByte = System.Text.Encoding.ASCII.GetBytes(value);
            byte[] fontCMD_5H = { 0x10, 0x02, 0x4D, 0x00, 0x3B, 0x1B, 0x00, 0x64, 0x47, 0x55, 0x4C, 0x49, 0x4D, 0x2E, 0x46, 0x4E, 0x54, 0x00, 0x00, 0x00, 0x16, 0x65, 0x5A, 0x00, 0x2D, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x01,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            byte[] fontCMD_3H = { 0x0A, 0x32, 0x00, 0x64, 0x47, 0x55, 0x4C, 0x49, 0x4D, 0x2E, 0x46, 0x4E, 0x54, 0x00, 0x00, 0x00, 0x19, 0x65, 0x4A, 0x01, 0x39, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x01,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0x1E, 0x44, 0x4D, 0x53, 0x28 };
            byte[] fontCMDEnd = { 0x29, 0x1F, 0x0A, 0x0B, 0x00, 0x00 };
            byte cmdLen = 0x00;
            List<byte> cmdList = new List<byte>();
            cmdList.AddRange(fontCMD_5H);
            cmdList.AddRange(valueByte);
            cmdList.AddRange(fontCMD_3H);
            cmdList.AddRange(valueByte);
            cmdList.AddRange(fontCMDEnd);
            Byte[] allCMD = cmdList.ToArray();
            // The length byte counts the whole command, checksum included, and equals
            // allCMD.Length. The fixed blocks total 57 + 58 + 6 = 121 bytes, so "AB" gives 125;
            // past 67 characters the total exceeds 255 and the cast keeps only the low 8 bits.
            cmdLen = (byte)(fontCMD_5H.Length + valueByte.Length + fontCMD_3H.Length + valueByte.Length + fontCMDEnd.Length);
            allCMD[2] = cmdLen;
            // The checksum covers everything but the last two bytes, the zero placeholders at the
            // end of fontCMDEnd, which are then overwritten high byte first.
            ushort crcValue = CalcularCRC(allCMD, allCMD.Length - 2);
            allCMD[allCMD.Length - 2] = (byte)(crcValue >> 8);
            allCMD[allCMD.Length - 1] = (byte)(crcValue & 0xFF);
            return allCMD;
        }
        /// <summary>
        /// Builds a command from a 57-byte header carrying height, width and position, then the
        /// value, then a 4-byte end whose last two bytes become the checksum. Type 1 inserts the
        /// value bare; any other type wraps it in Prefix and Postfix.
        /// </summary>
        public byte[] GenFileCMD(int x, int y, byte charHeight, byte charWidth, string value, int type)
        {
            byte[] fileCMD = { 0x10, 0x02, 0x52, 0x00, 0x3b, 0x00, 0x00, 0x00, 0x47, 0x55, 0x4C, 0x49, 0x4D, 0x2E, 0x46, 0x4E, 0x54, 0x00, 0x00, 0x00, 0x23, 0x0A, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x01,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            fileCMD[5] = charHeight; fileCMD[7] = charWidth;
            // x and y are stored low byte first in two bytes each, so only their low 16 bits
            // survive: x = 300 gives 0x2C, 0x01.
            fileCMD[22]= (byte)(x & 0xff); fileCMD[23] = (byte)(x>>8);
            fileCMD[24] = (byte)(y & 0xff); fileCMD[25] = (byte)(y >> 8);

            byte[] fileCMDEnd = { 0x0A, 0x0B, 0x00, 0x00 };
            byte[] Prefix = { 0x1E, 0x44, 0x4D, 0x53, 0x28 };
            byte[] Postfix = { 0x29, 0x1F };
            byte[] valueByte = Encoding.ASCII.GetBytes(value);
            byte cmdLen = 0x00;
            List<byte> finalCmd = new List<byte>();
            if (type == 1)
            {
                // Example: value "12345" gives 57 + 4 + 5 = 66 for type 1 and 57 + 4 + 5 + 2 + 5 =
                // 73 otherwise, again equal to the final array length.
                cmdLen = (byte)(fileCMD.Length + fileCMDEnd.Length + valueByte.Length);
                fileCMD[2] = cmdLen;
                finalCmd.AddRange(fileCMD);
                finalCmd.AddRange(valueByte);
            }
            else
            {
                cmdLen = (byte)(fileCMD.Length + fileCMDEnd.Length + Prefix.Length + Postfix.Length + valueByte.Length);
                fileCMD[2] = cmdLen;
                finalCmd.AddRange(fileCMD);
                finalCmd.AddRange(Prefix);
                finalCmd.AddRange(valueByte);
                finalCmd.AddRange(Postfix);
            }
            finalCmd.AddRange(fileCMDEnd);
            Byte[] allCMD = finalCmd.ToArray();
            // As in GenCodeAndChar, the checksum skips the two trailing placeholder bytes and is
            // stored high byte first.
            ushort crcValue = CalcularCRC(allCMD, allCMD.Length - 2);
            allCMD[allCMD.Length - 2] = (byte)(crcValue >> 8);
            allCMD[allCMD.Length - 1] = (byte)(crcValue & 0xFF);
            return allCMD;
        }
    }
    /// <summary>
    /// While alive, it makes the calling thread use the given credentials for outgoing network
    /// connections; use it in a using block so Dispose restores the thread's own identity.
    /// </summary>
    public class SharedTool : IDisposable
    {
        #region
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        /// <summary>
        /// A new-credentials logon keeps local access under the current identity and applies the
        /// username and password only to remote connections; the ip argument is passed as the
        /// domain.
        /// </summary>
        private const int LOGON32_LOGON_NEWCREDENTIALS = 9;
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("Advapi32.DLL")]
        private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(String pszUsername, String pszDomain, String pszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);
        [DllImport("Advapi32.DLL")]
        private static extern bool RevertToSelf();
        #endregion

        bool disposed = false;  // to detect redundant calls

        public SharedTool(string username, string password, string ip)
        {
            IntPtr tokenHandle = new IntPtr(0);
            IntPtr dupTokenHandle = new IntPtr(0);
            try
            {
                if (!LogonUser(username, ip, password, LOGON32_LOGON_NEWCREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref tokenHandle))
                {
                    // SetLastError on the LogonUser import is what lets GetLastWin32Error return
                    // that call's code.
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Exception("LogonUser error;Code=" + errorCode);
                }
                if (!ImpersonateLoggedOnUser(tokenHandle))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new Exception("ImpersonateLoggedOnUser error;Code=" + errorCode);
                }
            }
            finally
            {
                // The token handle is closed whether or not the steps succeeded; the impersonation
                // itself stays on the thread until RevertToSelf.
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }
                if (dupTokenHandle != IntPtr.Zero)
                {
                    CloseHandle(dupTokenHandle);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls revert only once. RevertToSelf acts on the calling
        /// thread, so dispose on the thread that created the object. The class has no finalizer, so
        /// skipping Dispose leaves the thread impersonating.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                RevertToSelf();
                disposed = true;
            }
        }
    }
}
