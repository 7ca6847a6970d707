/*
 * Converts objects to and from flat packets of named strings by reflection, matching property
 * names exactly. Byte arrays travel as base64 and other values as invariant-culture text, so 35.2
 * is sent as "35.2" on every machine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Prironor.Api.Ufx.Impl
{
    /// <summary>
    /// 打包解包：对象的公有属性按名称成为包的字段，byte[]以base64传送。
    /// </summary>
    internal static class UfxPacket
    {
        /// <summary>
        /// 类名所带的功能号或主题号：Req338511为338511，Sub33333为33333。
        /// </summary>
        internal static int NumberOf(Type type)
        {
            // Drops a three-letter prefix and parses the rest, so Req338514 gives 338514; a name
            // whose remainder is not a number throws FormatException.
            return int.Parse(type.Name.Substring(3));
        }

        internal static Dictionary<string, string> Pack(object obj)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Properties that are null are left out of the packet.
            foreach (var property in obj.GetType().GetProperties())
            {
                object value = property.GetValue(obj);
                if (value is byte[] bytes)
                    fields[property.Name] = Convert.ToBase64String(bytes);
                else if (value != null)
                    fields[property.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return fields;
        }

        internal static T Unpack<T>(Dictionary<string, string> fields) where T : new()
        {
            T obj = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                // Fields missing from the packet leave the property at its default.
                if (!fields.TryGetValue(property.Name, out string text) || text == null)
                    continue;
                // A char property needs exactly one character of text, or Convert throws
                // FormatException.
                property.SetValue(obj, property.PropertyType == typeof(byte[])
                    ? Convert.FromBase64String(text)
                    : Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return obj;
        }
    }
}
