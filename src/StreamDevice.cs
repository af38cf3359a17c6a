/*
 * Base for byte-stream devices. A subclass pushes received bytes into AddReadData, which appends
 * them to the assigned StreamDataProcessor. When a handler is set, AddReadData then raises
 * DataRecevied once for each complete message the processor reports.
 */
using System;

namespace DataCollection;

public abstract class StreamDevice
{
    #region 事件
    private StreamDataProcessor? mProcessor;
    public delegate void DataReceviedHandler(StreamDevice obj, DataReceviedEventArgs args);
    private event DataReceviedHandler? mDataReceviedHandler;
    #endregion
    #region 属性
    private string mName = "";
    private int mId = -1;

    public int Id { get { return mId; } set { mId = value; } }
    public string Name { get { return mName; } set { mName = value; } }
    public virtual string Type
    {
        get
        {
            return "StreamDevice";
        }
    }
    #endregion
    /// <summary>
    /// Assigning this property replaces the handler rather than adding to it.
    /// </summary>
    public DataReceviedHandler? DataRecevied { get => mDataReceviedHandler; set => mDataReceviedHandler = value; }
    public StreamDataProcessor? DataProcessor { get => mProcessor; set => mProcessor = value; }
    public abstract void Close();


    public abstract void Open();
    protected StreamDevice() { }
    public abstract void Write(byte[] msg);
    protected void AddReadData(byte[] msg)
    {
        if (mProcessor == null)
        {
            throw new Exception("data processor has not been specified");
        }

        mProcessor.Add(msg);
        // Without a handler, the bytes only accumulate in the processor and nothing is read out.
        // With one, each event gets a fresh buffer sized by BytesToRead and filled by Read, until
        // HasFoundCompleteData turns false.
        if (mDataReceviedHandler != null)
        {
            while (mProcessor.HasFoundCompleteData())
            {
                DataReceviedEventArgs e = new DataReceviedEventArgs(mProcessor.BytesToRead());
                mProcessor.Read(e.Data);
                mDataReceviedHandler(this, e);
            }
        }
    }

}
