/*
 * Defines the SECS-II data model: item format codes, port and connection options, a COM view of a
 * transaction, the message, and the item tree of its body. A SECsMessage owns one root
 * SECsDataItem. Each item either holds children in an ArrayList or is a leaf with a Format and a
 * Value; children are added by the Add overloads and found by index or Name. The To… readers pass
 * leaf values through Convert, treating a one-byte array as a scalar and a single value as a
 * one-element array. Both classes are [Serializable], which lets the spool files write whole
 * messages with BinaryFormatter.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Torrozo.Semi.Common
{
    /// <summary>
    /// SECS-II item formats. The values are the E5 format codes (format byte >> 2), shared by
    /// number and by name with the tool model's SECSFormats.
    /// </summary>
    public enum SECsFormat
    {
        /// <summary>
        /// Shifting a value left by two gives the format byte's upper six bits: Ascii 16 gives 0x40
        /// and U4 44 gives 0xB0, and the low two bits carry the length-byte count. List 0 is also
        /// the Format a new SECsDataItem starts with.
        /// </summary>
        List = 0,
        Binary = 8,
        Boolean = 9,
        Ascii = 16,
        Char = 18,
        I8 = 24,
        I1 = 25,
        I2 = 26,
        I4 = 28,
        F8 = 32,
        F4 = 36,
        U8 = 40,
        U1 = 41,
        U2 = 42,
        U4 = 44,
        UNRECOGNIZE_FORMAT = 63
    }

    public enum SECsPortType
    {
        HSMS,
        RS232
    }

    public enum SECsConnectionMode
    {
        Passive,
        Active
    }

    [ComVisible(true)]
    [Guid("6C1E4F0A-3B7D-4B8E-9E61-2A4D5C7F8B01")]
    public interface ICOMSECsTransaction
    {
        bool Sync { get; set; }
        int Id { get; set; }
        int DirectionId { get; set; }
        int DeviceId { get; set; }
        string Name { get; set; }
        object Tag { get; set; }
        bool NeedReply { get; set; }
        SECsMessage Primary { get; set; }
        SECsMessage Secondary { get; set; }
    }

    /// <summary>
    /// A SECS-II message: stream, function, the W bit the application asks for, and the body
    /// as a tree of items under DataItem (the root itself is never encoded).
    /// </summary>
    [Serializable]
    public class SECsMessage
    {
        /// <summary>
        /// A new message starts with an empty List root, so callers can Add body items straight
        /// away.
        /// </summary>
        private SECsDataItem dataItem = new SECsDataItem();
        private byte[] header;
        private int stream;
        private int function;
        private bool needReply;
        private string name;
        private string descriptor;

        public SECsMessage()
        {
        }

        /// <summary>
        /// For example, new SECsMessage(true, 1, 3) is S1F3 with a reply requested. The
        /// parameterless constructor leaves stream and function at 0 and NeedReply false.
        /// </summary>
        public SECsMessage(bool needReply, int stream, int function)
        {
            this.needReply = needReply;
            this.stream = stream;
            this.function = function;
        }

        public SECsDataItem DataItem
        {
            get { return dataItem; }
            set { dataItem = value; }
        }

        public byte[] Header
        {
            get { return header; }
            set { header = value; }
        }

        public int Stream
        {
            get { return stream; }
            set { stream = value; }
        }

        public int Function
        {
            get { return function; }
            set { function = value; }
        }

        public bool NeedReply
        {
            get { return needReply; }
            set { needReply = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }
    }

    /// <summary>
    /// One node of a message body: a list holding children, or a leaf holding a value.
    /// Children are found by index or by name (first match); a missing one gives null.
    /// </summary>
    [Serializable]
    public class SECsDataItem
    {
        /// <summary>
        /// Elements treats a value equal to this text as having no elements, while ToString returns
        /// the text unchanged.
        /// </summary>
        private const string NullValue = "*null*";

        private ArrayList items = new ArrayList();
        private string name;
        private SECsFormat format = SECsFormat.List;
        private object value;
        private bool isArray;
        private object tag;

        public SECsDataItem()
        {
        }

        public SECsDataItem(SECsFormat format)
        {
            this.format = format;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public SECsFormat Format
        {
            get { return format; }
            set { format = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public bool IsArray
        {
            get { return isArray; }
            set { isArray = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Reading an index outside 0..Count-1 gives null, but the setter passes the index straight
        /// to ArrayList, which throws ArgumentOutOfRangeException.
        /// </summary>
        public SECsDataItem this[int index]
        {
            get { return index >= 0 && index < items.Count ? (SECsDataItem)items[index] : null; }
            set { items[index] = value; }
        }

        /// <summary>
        /// The setter replaces the first child whose Name matches, or else appends. The key only
        /// locates the slot: an item named "B" stored under "A" is later found by "B", not by "A".
        /// </summary>
        public SECsDataItem this[string name]
        {
            get { return Items(name); }
            set
            {
                int index = IndexOf(name);
                if (index < 0)
                {
                    items.Add(value);
                }
                else
                {
                    items[index] = value;
                }
            }
        }

        public SECsDataItem Items(string name)
        {
            int index = IndexOf(name);
            return index < 0 ? null : (SECsDataItem)items[index];
        }

        public SECsDataItem Items(int index)
        {
            return this[index];
        }

        /// <summary>
        /// The match is ordinal, so "Clock" and "clock" differ. A null name matches the first
        /// unnamed child, such as one added by Add().
        /// </summary>
        private int IndexOf(string name)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (string.Equals(((SECsDataItem)items[i]).name, name, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Add()
        {
            items.Add(new SECsDataItem());
        }

        public void Add(SECsDataItem item)
        {
            items.Add(item);
        }

        public void Add(string name)
        {
            SECsDataItem item = new SECsDataItem();
            item.name = name;
            items.Add(item);
        }

        public void Add(string name, object value)
        {
            Add(name, value, SECsFormat.Ascii);
        }

        public void Add(string name, object value, SECsFormat format)
        {
            // For example, Add("x", 5, SECsFormat.Binary) stores new byte[] { 5 }. A byte[] or a
            // string is stored as is, and 300 makes Convert.ToByte throw OverflowException.
            SECsDataItem item = new SECsDataItem(format);
            item.name = name;
            // The encoder takes Binary values as byte[]: a number given for a Binary item is
            // stored as its single byte.
            if (format == SECsFormat.Binary && value is IConvertible && !(value is string))
            {
                value = new byte[] { Convert.ToByte(value) };
            }
            item.value = value;
            items.Add(item);
        }

        /// <summary>
        /// Every call adds a child named "Ln", so with several lists the name lookup finds only the
        /// first; later ones must be reached by index.
        /// </summary>
        public void AddList()
        {
            Add("Ln");
        }

        /// <summary>
        /// A one-byte array is unwrapped, so a Binary item holding { 7 } gives ToInt() 7. A longer
        /// array stays an array, and the Convert calls then throw InvalidCastException. A null
        /// value converts to 0 or false.
        /// </summary>
        private object Scalar
        {
            get
            {
                byte[] bytes = value as byte[];
                return bytes != null && bytes.Length == 1 ? bytes[0] : value;
            }
        }

        public int ToInt()
        {
            return Convert.ToInt32(Scalar);
        }

        public int ToInt32()
        {
            return Convert.ToInt32(Scalar);
        }

        public long ToLong()
        {
            return Convert.ToInt64(Scalar);
        }

        public bool ToBoolean()
        {
            return Convert.ToBoolean(Scalar);
        }

        public byte ToByte()
        {
            return Convert.ToByte(Scalar);
        }

        /// <summary>
        /// Flattens Value for the array readers. Null or the NullValue text gives no elements, and
        /// a single value gives one. An array is copied element by element, so uint[] { 1, 2 }
        /// becomes { 1u, 2u } and a byte[] yields its bytes.
        /// </summary>
        private object[] Elements()
        {
            if (value == null || NullValue.Equals(value))
            {
                return new object[0];
            }
            Array array = value as Array;
            if (array == null)
            {
                return new object[] { value };
            }
            object[] result = new object[array.Length];
            array.CopyTo(result, 0);
            return result;
        }

        public short[] ToArrayInt16()
        {
            // Each element goes through Convert, so 40000 throws OverflowException here, as does a
            // negative number in ToArrayUInt; a numeric string such as "12" is parsed.
            return Array.ConvertAll(Elements(), e => Convert.ToInt16(e));
        }

        public int[] ToArrayInt()
        {
            return Array.ConvertAll(Elements(), e => Convert.ToInt32(e));
        }

        public int[] ToArrayInt32()
        {
            return ToArrayInt();
        }

        public uint[] ToArrayUInt()
        {
            return Array.ConvertAll(Elements(), e => Convert.ToUInt32(e));
        }

        /// <summary>The plain value text: array elements joined by spaces, "" for none.</summary>
        public override string ToString()
        {
            if (value == null)
            {
                return "";
            }
            // int[] { 1, 2, 3 } gives "1 2 3". A byte[] skips the join and falls to
            // value.ToString(), which for an array gives its type name.
            if (value is Array && !(value is byte[]))
            {
                return string.Join(" ", Array.ConvertAll(Elements(), e => e.ToString()));
            }
            return value.ToString();
        }
    }
}
