/*
 * Converts between property lists and the plain .NET values used elsewhere in the program, on top
 * of the Claunia.PropertyList library. Reading parses a file or byte array with PropertyListParser
 * and maps the resulting tree to dictionaries, lists and primitives through ToObject. Writing maps
 * such values back into an NSObject tree through ToNSObject and serialises it as XML or binary.
 * The two mappings mirror each other, with integers narrowed to int when they fit and the CF$UID
 * dictionary carrying keyed-archive UIDs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    /// <summary>
    /// Reads XML and binary property lists into plain objects (Dictionary&lt;string, object&gt;,
    /// List&lt;object&gt;, string, int/long, double, bool, DateTime, byte[]) and writes such objects back.
    /// A keyed-archive UID stands as a one-key dictionary {"CF$UID": n}, as in XML plists.
    /// </summary>
    public static class PListReadWrite
    {
        private const string UidKey = "CF$UID";

        public static object readPlist(string path)
        {
            // PropertyListParser picks XML or binary from the content itself, so callers need not
            // know the format.
            return ToObject(PropertyListParser.Parse(path));
        }

        /// <summary>
        /// Null for null or empty data.
        /// </summary>
        public static object readPlist(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            return ToObject(PropertyListParser.Parse(data));
        }

        /// <summary>
        /// With true, the base64 text of &lt;data&gt; in XML output is broken into lines; else one line.
        /// </summary>
        public static bool InsertLineBreaks = false;

        public static string writeXml(object value)
        {
            string xml = ToNSObject(value, false).ToXmlPropertyList();
            if (InsertLineBreaks)
                return xml;
            // All whitespace inside each data element is removed:
            // "<data>\n\tABCD\n\tEFGH\n</data>" becomes "<data>ABCDEFGH</data>".
            return Regex.Replace(xml, @"<data>\s*([^<]*?)\s*</data>", m => "<data>" + Regex.Replace(m.Groups[1].Value, @"\s", "") + "</data>");
        }

        public static void writeXml(object value, string path)
        {
            // UTF8Encoding(false) writes the text without a byte order mark.
            File.WriteAllText(path, writeXml(value), new UTF8Encoding(false));
        }

        public static byte[] writeBinary(object value)
        {
            // Passing true lets CF$UID dictionaries become real UIDs in the binary form.
            return BinaryPropertyListWriter.WriteToArray(ToNSObject(value, true));
        }

        public static void writeBinary(object value, string path)
        {
            File.WriteAllBytes(path, writeBinary(value));
        }

        private static object ToObject(NSObject obj)
        {
            switch (obj)
            {
                case null:
                    return null;
                case NSDictionary dic:
                    Dictionary<string, object> result = new Dictionary<string, object>();
                    // Values convert recursively, so nested dictionaries and arrays become nested
                    // Dictionary and List objects.
                    foreach (var pair in dic)
                        result[pair.Key] = ToObject(pair.Value);
                    return result;
                case NSArray array:
                    return array.Select(ToObject).ToList();
                case NSSet set:
                    // A set comes back as a List, so writing it out again gives an array, not a
                    // set.
                    return set.AllObjects().Select(ToObject).ToList();
                case NSString str:
                    return str.Content;
                case NSData data:
                    return data.Bytes;
                case NSDate date:
                    return date.Date;
                case UID uid:
                    // The UID becomes an int in a one-key dictionary, the same shape an XML plist
                    // gives for a CF$UID integer that fits in int.
                    return new Dictionary<string, object> { { UidKey, (int)uid.ToUInt64() } };
                case NSNumber number:
                    // Booleans are tested before numbers because NSNumber holds bools, integers
                    // and reals alike.
                    if (number.isBoolean())
                        return number.ToBool();
                    if (number.isReal())
                        return number.ToDouble();
                    long value = number.ToLong();
                    // Integers narrow to int when in range: 42 gives int 42, while 5000000000
                    // stays long, so readers must accept either type.
                    if (value >= int.MinValue && value <= int.MaxValue)
                        return (int)value;
                    return value;
                default:
                    // Any other node kind falls back to the library's own ToObject conversion.
                    return obj.ToObject();
            }
        }

        /// <summary>
        /// A {"CF$UID": n} dictionary becomes a UID in binary form and stays a dictionary in XML.
        /// </summary>
        private static NSObject ToNSObject(object value, bool binary)
        {
            switch (value)
            {
                case null:
                    // Plists have no null, so null is written as an empty string and reads back as
                    // "".
                    return new NSString("");
                case NSObject ns:
                    return ns;
                // string and byte[] must come before IEnumerable, or text would become an array of
                // chars and bytes an array of numbers.
                case string str:
                    return new NSString(str);
                case byte[] data:
                    return new NSData(data);
                case bool b:
                    return new NSNumber(b);
                case DateTime time:
                    return new NSDate(time);
                case double d:
                    return new NSNumber(d);
                case float f:
                    return new NSNumber(f);
                case decimal m:
                    return new NSNumber((double)m);
                case ulong ul:
                    return new NSNumber((long)ul);
                case IDictionary dic:
                    // Only in binary output does a single-key CF$UID dictionary with an integer
                    // value become a UID; otherwise dictionaries are written key by key, keys
                    // converted with ToString.
                    if (binary && dic.Count == 1 && dic.Contains(UidKey) && IsInteger(dic[UidKey]))
                        return new UID(Convert.ToUInt64(dic[UidKey]));
                    NSDictionary result = new NSDictionary();
                    foreach (DictionaryEntry entry in dic)
                        result.Add(entry.Key.ToString(), ToNSObject(entry.Value, binary));
                    return result;
                // Coming after IDictionary, this branch sees only non-dictionary sequences, each
                // element converted recursively.
                case IEnumerable list:
                    return new NSArray(list.Cast<object>().Select(o => ToNSObject(o, binary)).ToArray());
                default:
                    if (IsInteger(value))
                        return new NSNumber(Convert.ToInt64(value));
                    // Anything else, including a boxed enum, which IsInteger does not match, is
                    // written as its ToString text.
                    return new NSString(value.ToString());
            }
        }

        private static bool IsInteger(object value)
        {
            return value is int || value is long || value is short || value is byte || value is sbyte || value is uint || value is ushort || value is ulong;
        }
    }
}
