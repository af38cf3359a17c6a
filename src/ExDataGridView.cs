/*
 * A read-only grid whose columns come from the displayed properties of a type, each named after
 * the property and headed by its caption. InsertData reads those same properties from an object
 * and inserts the row at index 0, so the newest entry is on top.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace DataCollection
{
    /// <summary>
    /// 按类型的属性生成列的表格，新数据插入在第一行
    /// </summary>
    public class ExDataGridView : DataGridView
    {
        private List<PropertyInfo> mProperties;

        public ExDataGridView(Type type)
        {
            ReadOnly = true;
            AllowUserToAddRows = false;
            RowHeadersVisible = false;
            mProperties = DisplayAttribute.GetDisplayProperties(type);
            foreach (var pi in mProperties)
            {
                Columns.Add(pi.Name, CaptionAttribute.GetCaption(pi));
            }
        }

        public void InsertData(object obj)
        {
            var values = new object[mProperties.Count];
            for (int i = 0; i < mProperties.Count; i++)
            {
                values[i] = mProperties[i].GetValue(obj);
            }
            Rows.Insert(0, values);
        }
    }
}
