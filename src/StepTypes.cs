/*
 * Shared declarations for the data-collection code: delegate signatures for value, status, message
 * and PLC events, the enums used for message level, I/O trigger condition and processing strategy,
 * and two small value structs for limits and data item descriptions.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataCollection
{
    public delegate void ValueChangedEvent(string address, bool isReset);

    public delegate void PlcReadySignalHandler(object obj, EventArgs args);

    public enum StepMsgType
    {
        Debug,
        Info,
        Error
    }

    public enum IoTriggerType
    {
        TriggerByTrue,
        TriggerByFalse,
        TriggerByEdgeUp,
        TriggerByEdgeDown,
    }

    public enum ProcessStrategy
    {
        Mono,
        Continous
    }


    /// <summary>
    /// A struct, so it is copied on assignment and both limits default to 0.
    /// </summary>
    public struct ValueLimits 
    {
        public float lowLimit, upLimit;
    }

    public struct DataItem
    {
        public string caption, name, type;
        public object defaultValue;
    }

    public delegate void DeviceStatusChanged(object obj, EventArgs args);
    public delegate void StepMsgHandler(object obj, StepMsgEventArgs args);
    public delegate void NewStepProductHandler(object obj, EventArgs args);
    public delegate void StepProductStatusChangedHandler(object obj, EventArgs args);
    public delegate void NewStepRepoHandler(object obj, EventArgs args);
    public delegate void StepRepoDataChangedHandler(object obj, EventArgs args);
    public delegate void PLCDeviceEventHandler(PLCDevice plc, EventArgs args);

}
