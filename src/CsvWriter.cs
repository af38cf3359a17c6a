/*
 * Writes one object per CSV line, with a column for each displayed property of a given type. The
 * constructor fixes the columns, Open must run before Write, and Close ends the stream. A header
 * row of captions goes out only when the file is overwritten, missing or empty, so appending to an
 * existing log keeps a single header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace DataCollection
{
    /// <summary>
    /// 按类型的属性把对象逐行写入CSV文件，新文件先写标题行
    /// </summary>
    public class CsvWriter
    {
        private List<PropertyInfo> mProperties;
        private StreamWriter mWriter;

        public CsvWriter(Type type)
        {
            mProperties = DisplayAttribute.GetDisplayProperties(type);
        }

        public void Open(string path, bool overwrite)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            bool isNew = overwrite || !File.Exists(path) || new FileInfo(path).Length == 0;
            // FileShare.ReadWrite lets other programs open the file for reading or writing while
            // this stream holds it.
            var fs = new FileStream(path, overwrite ? FileMode.Create : FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            mWriter = new StreamWriter(fs, Encoding.UTF8);
            if (isNew)
            {
                var captions = new List<string>();
                foreach (var pi in mProperties)
                {
                    captions.Add(Escape(CaptionAttribute.GetCaption(pi)));
                }
                WriteLine(string.Join(",", captions));
            }
        }

        public void Write(object obj)
        {
            var values = new List<string>();
            foreach (var pi in mProperties)
            {
                var v = pi.GetValue(obj);
                // A null property value becomes an empty field, so the column count stays the same
                // on every line.
                values.Add(Escape(v == null ? "" : v.ToString()));
            }
            WriteLine(string.Join(",", values));
        }

        public void Close()
        {
            if (mWriter != null)
            {
                try
                {
                    mWriter.Close();
                }
                catch (ObjectDisposedException)
                {
                    //由TcsStep的析构函数调用时文件流可能已被回收
                }
                mWriter = null;
            }
        }

        private void WriteLine(string line)
        {
            // Locking makes each line and its flush one step, so lines written from different
            // threads don't interleave. Flushing after every line keeps the file current without
            // waiting for Close.
            lock (this)
            {
                mWriter.WriteLine(line);
                mWriter.Flush();
            }
        }

        private static string Escape(string s)
        {
            // Fields with a comma, quote or newline are wrapped in quotes with inner quotes
            // doubled: a"b becomes "a""b".
            if (s.Contains(",") || s.Contains("\"") || s.Contains("\n"))
            {
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            }
            return s;
        }
    }
}
