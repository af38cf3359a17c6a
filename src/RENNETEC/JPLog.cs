/*
 * Appends timestamped lines to one text file per day under a log folder relative to the working
 * directory, through the single shared Instance. Each write first calls CheckDate, which swaps the
 * open StreamWriter for a new file when the date-based name changes, and then flushes at once.
 * Errors while writing to the file are swallowed.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RENNETEC
{
    public class JPLog
    {
        const string mLogPath = ".\\log\\";
        private StreamWriter mStreamWriter;
        private string mFileName;
        public static readonly JPLog Instance = new JPLog();
        public delegate void ShowMsgCallBack(string s);
        private JPLog()
        {
            if (!Directory.Exists(mLogPath))
            {
                Directory.CreateDirectory(mLogPath);
            }
            CheckDate();
        }

        //打开当天的日志文件；过了零点时换到新的一天
        private void CheckDate()
        {
            // The name comes from the current date, so the first write after midnight opens a new
            // file. Append mode keeps the earlier lines of the same day.
            string fn = mLogPath+"log_"+DateTime.Now.ToString("yyyy_MM_dd")+".txt";
            if (fn != mFileName)
            {
                mStreamWriter?.Close();
                mStreamWriter = new StreamWriter(fn, true);
                mFileName = fn;
            }
        }

        public static string byteToString(byte[] value)
        {
            string result = "";
            foreach (byte i in value)
            {
                // Each byte becomes two uppercase hex digits and a space, so {0x0A, 0xFF} gives
                // "0A FF " with a trailing space.
                string s = string.Format("{0:X2}", Convert.ToInt32(i));
                result += (s + " ");
            }
            return result;
        }

        public string WriteInfo(string message)
        {
            return WriteInfo("{0}", message);
        }

        public string WriteInfo(string format, params object[] obj)
        {
            string s = string.Format("[{0}] {1}", DateTime.Now.ToString("HH:mm:ss.fff"),
                string.Format(format, obj));
            try
            {
                CheckDate();
                mStreamWriter.WriteLine(s);
                mStreamWriter.Flush();
            }
            catch
            {
            }

            return s;
        }

        public void WriteLine(string msg)
        {
            try
            {
                CheckDate();
                mStreamWriter.WriteLine(msg);
                mStreamWriter.Flush();
            }
            catch
            {
            }
        }

    }
}
