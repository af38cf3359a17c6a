/*
 * Describes one test step: its name and caption, the ordered list of data items it records, and
 * optional low/high limits keyed by item name. AddItem appends items, SetLimits creates or
 * overwrites a limit, and CheckIsInLimit judges a value against it.
 */
using System.Collections.Generic;

namespace DataCollection
{
    /// <summary>
    ///     测试步骤的数据定义，支持编辑上下线
    /// </summary>
    public class StepData
    {
        #region 构造

        public StepData(string _name, string _caption)
        {
            name = _name;
            caption = _caption;
        }

        private string name;
        private string caption;
        /// <summary>
        /// Duplicate item names are not rejected; limits are matched by name, so items sharing a
        /// name share one limit.
        /// </summary>
        private List<DataItem> items = new List<DataItem>();
        private Dictionary<string, ValueLimits> limits = new Dictionary<string, ValueLimits>();

        #endregion

        public void AddItem(string _name, string _caption, string type, object defaultValue)
        {
            var item = new DataItem();
            item.name = _name;
            item.type = type;
            item.caption = _caption;
            item.defaultValue = defaultValue;
            items.Add(item);
        }

        public bool CheckIsInLimit(string _itemName, float value)
        {
            // An item with no limit entry always passes.
            if (!Limits.ContainsKey(_itemName)) return true;
            var lm = Limits[_itemName];
            // Both bounds are inclusive: with limits 1.0 and 2.0, the values 1.0 and 2.0 pass and
            // 2.01 fails.
            return value >= lm.lowLimit && value <= lm.upLimit;
        }

        public void SetLimits(string _itemName, float lowLimit, float highLimit)
        {
            // An existing entry is read, updated and stored back under the same key, and a new
            // name gets a fresh entry. A low limit above the high limit is accepted, after which
            // no value passes.
            if (Limits.ContainsKey(_itemName))
            {
                var lm = Limits[_itemName];
                lm.lowLimit = lowLimit;
                lm.upLimit = highLimit;
                Limits[_itemName] = lm;
            }
            else
            {
                var lm = new ValueLimits();
                lm.lowLimit = lowLimit;
                lm.upLimit = highLimit;
                Limits[_itemName] = lm;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<DataItem> Items
        {
            get { return items; }
            set { items = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public Dictionary<string, ValueLimits> Limits
        {
            get { return limits; }
            // Assigning replaces every limit at once with the given dictionary object.
            set { limits = value; }
        }
    }
}
