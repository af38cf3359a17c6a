/*
 * Two property attributes decide which public properties a table or CSV shows and under what
 * heading. GetDisplayProperties filters a type's properties and GetCaption names each one. The
 * grid and the CSV writer both build their columns from that same filtered list, so their column
 * order matches.
 */
using System;

namespace DataCollection
{
    /// <summary>
    /// 属性在表格和CSV中显示的标题
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CaptionAttribute : Attribute
    {
        private string mCaption;

        public CaptionAttribute(string caption)
        {
            mCaption = caption;
        }

        public string Caption { get => mCaption; }

        public static string GetCaption(System.Reflection.PropertyInfo pi)
        {
            var a = (CaptionAttribute)GetCustomAttribute(pi, typeof(CaptionAttribute));
            // A property without the attribute falls back to its own name, so an untagged property
            // Count is headed Count.
            return a == null ? pi.Name : a.Caption;
        }
    }

    /// <summary>
    /// 属性是否在表格和CSV中显示
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayAttribute : Attribute
    {
        private bool mIsDisplay;

        public DisplayAttribute(bool isDisplay)
        {
            mIsDisplay = isDisplay;
        }

        public bool IsDisplay { get => mIsDisplay; }

        public static System.Collections.Generic.List<System.Reflection.PropertyInfo> GetDisplayProperties(Type type)
        {
            var result = new System.Collections.Generic.List<System.Reflection.PropertyInfo>();
            foreach (var pi in type.GetProperties())
            {
                var a = (DisplayAttribute)GetCustomAttribute(pi, typeof(DisplayAttribute));
                // Properties are shown by default: with no attribute a property is listed, and
                // only an explicit Display(false) leaves it out.
                if (a == null || a.IsDisplay)
                {
                    result.Add(pi);
                }
            }
            return result;
        }
    }
}
