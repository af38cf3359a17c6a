/*
 * Abstract base for data collection devices: subclasses supply Open and Close, while the base only
 * stores a name, a status text, working and debug flags, and a TcsStep reference, all settable
 * without checks.
 */
namespace DataCollection
{
    /// <summary>
    /// 工位中所有数据采集装置的基类
    /// </summary>
    public abstract class Device
    {
        private string mName = "";
        private string mStatus = "";
        private bool mIsWorking;
        private bool mIsDebugMode;
        private TcsStep mWorkingStep;

        public abstract void Open();
        public abstract void Close();

        public string Name { get => mName; set => mName = value; }
        public string Status { get => mStatus; set => mStatus = value; }
        public bool IsWorking { get => mIsWorking; set => mIsWorking = value; }
        public bool IsDebugMode { get => mIsDebugMode; set => mIsDebugMode = value; }
        public TcsStep WorkingStep { get => mWorkingStep; set => mWorkingStep = value; }
    }
}
