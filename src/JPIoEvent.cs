/*
 * Tracks the last known value of each watched boolean address and decides, according to
 * TriggerType, whether a new reading fires ValueChanged. Display names are kept for both inputs
 * and outputs, and the output list is what PLCDevice.InitOutput sets to false.
 */
namespace DataCollection
{
    using System.Collections.Generic;

    public class JPIoEvent
    {
        Dictionary<string, bool> mPrevValues = new Dictionary<string, bool>();

        Dictionary<string, string> mAddressName = new Dictionary<string, string>();

        List<string> mOutputAddress = new List<string>();

        private ValueChangedEvent mEvents;
        public ValueChangedEvent ValueChanged { get => mEvents; set => mEvents = value; }
        private IoTriggerType mTriggerType;

        /// <summary>
        /// Registering an address resets its previous value to false; name must not be null, and an
        /// empty name falls back to the address itself.
        /// </summary>
        public void AddAddress(string address, string name= "")
        {
            mPrevValues[address] = false;

            if (name.Length > 0)
            {
                mAddressName[address] = name;
            }
            else
            {
                mAddressName[address] = address;
            }
        }

        public void AddOutput(string address, string name = "")
        {
            mOutputAddress.Add(address);

            if (name.Length > 0)
            {
                mAddressName[address] = name;
            }
            else
            {
                mAddressName[address] = address;
            }
        }

        /// <summary>
        /// The address must have been added with AddAddress, otherwise the dictionary lookup
        /// throws. Level modes fire on every matching reading; edge modes need a change, e.g. under
        /// TriggerByEdgeUp the readings false, true, true fire only on the second. The handler
        /// always receives false as its second argument.
        /// </summary>
        public bool UpdateValue(string address, bool b)
        {
            // With no subscriber nothing fires and the previous value is not updated either.
            if (mEvents == null) return false;

            bool triggered = false;
            bool prevVal = mPrevValues[address];

            switch (mTriggerType)
            {
                case IoTriggerType.TriggerByTrue:
                    {
                        if (b == true)
                        {
                            mEvents(address, false);
                            triggered = true;
                        }
                    }
                    break;
                case IoTriggerType.TriggerByFalse:
                    {
                        if (b == false)
                        {
                            mEvents(address, false);
                            triggered = true;
                        }
                    }
                    break;
                case IoTriggerType.TriggerByEdgeUp:
                    {
                        if (prevVal == false && b == true)
                        {
                            mEvents(address, false);
                            triggered = true;
                        }
                    }
                    break;
                case IoTriggerType.TriggerByEdgeDown:
                    {
                        if (prevVal == true && b == false)
                        {
                            mEvents(address, false);
                            triggered = true;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Recording the reading after the comparison is what lets the next call detect an
            // edge.
            mPrevValues[address] = b;

            return triggered;
        }

        public Dictionary<string, string> AddressName { get => mAddressName; }
        public List<string> OutputAddress { get => mOutputAddress; }
        public Dictionary<string, bool> PrevValues { get => mPrevValues; set => mPrevValues = value; }

        public IoTriggerType TriggerType { get => mTriggerType; set => mTriggerType = value; }
    }


}
