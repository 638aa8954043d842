// Stand-in for the System.IO.BACnet library (no registry serves it): BACnet's tag encoding of values,
// as the weekly-schedule builders and the client's requests put it together.
using System.Collections.Generic;
using System.Globalization;
using System.IO.BACnet.Serialize;

namespace System.IO.BACnet.Serialize
{
    /// <summary>Bytes being encoded: buffer[0..offset) is written; the array grows as needed.</summary>
    public class EncodeBuffer
    {
        public byte[] buffer;
        public int offset;

        public EncodeBuffer() { buffer = new byte[1472]; }

        public void Add(byte b)
        {
            if (offset == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            buffer[offset++] = b;
        }

        public void Add(byte[] bytes)
        {
            foreach (byte b in bytes) Add(b);
        }

        public byte[] ToArray()
        {
            byte[] result = new byte[offset];
            Array.Copy(buffer, result, offset);
            return result;
        }
    }
}

namespace System.IO.BACnet.Storage
{
    public static class Property
    {
        /// <summary>A value from its text: "8:00:00" for a time, numbers in invariant culture.</summary>
        public static BacnetValue DeserializeValue(string value, BacnetApplicationTags type)
        {
            switch (type)
            {
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME:
                    return new BacnetValue(type, DateTime.MinValue.Add(TimeSpan.Parse(value, CultureInfo.InvariantCulture)));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT:
                    return new BacnetValue(type, int.Parse(value, CultureInfo.InvariantCulture));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                    return new BacnetValue(type, uint.Parse(value, CultureInfo.InvariantCulture));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE:
                    return new BacnetValue(type, double.Parse(value, CultureInfo.InvariantCulture));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
                    return new BacnetValue(type, value);
                default:
                    // Tags other than these five throw here, whereas the library's
                    // DeserializeValue also reads others, such as BOOLEAN, REAL and ENUMERATED.
                    throw new NotSupportedException(type.ToString());
            }
        }
    }
}

namespace System.IO.BACnet
{
    public static class ASN1
    {
        public const uint BACNET_ARRAY_ALL = uint.MaxValue;

        public static void encode_tag(EncodeBuffer buffer, byte tagNumber, bool contextSpecific, uint lengthValueType)
        {
            byte first = (byte)(contextSpecific ? 0x08 : 0);
            byte[] extraTag = tagNumber <= 14 ? new byte[0] : new[] { tagNumber };
            first |= (byte)(tagNumber <= 14 ? tagNumber << 4 : 0xF0);
            if (lengthValueType <= 4)
            {
                buffer.Add((byte)(first | lengthValueType));
                buffer.Add(extraTag);
            }
            else
            {
                buffer.Add((byte)(first | 5));
                buffer.Add(extraTag);
                if (lengthValueType < 254) buffer.Add((byte)lengthValueType);
                else
                {
                    // Lengths from 254 up always take 254 plus two bytes here, so above 65535 only
                    // the low 16 bits are kept. BACnet, which the library follows, uses 255 plus
                    // four bytes there, the form Decoder.Tag reads.
                    buffer.Add(254);
                    buffer.Add((byte)(lengthValueType >> 8));
                    buffer.Add((byte)lengthValueType);
                }
            }
        }

        public static void encode_opening_tag(EncodeBuffer buffer, byte tag) { encode_tag(buffer, tag, true, 0); buffer.buffer[buffer.offset - (tag <= 14 ? 1 : 2)] |= 0x06; }

        public static void encode_closing_tag(EncodeBuffer buffer, byte tag) { encode_tag(buffer, tag, true, 0); buffer.buffer[buffer.offset - (tag <= 14 ? 1 : 2)] |= 0x07; }

        static byte[] unsignedBytes(uint value)
        {
            int n = value < 0x100 ? 1 : value < 0x10000 ? 2 : value < 0x1000000 ? 3 : 4;
            byte[] b = new byte[n];
            for (int i = 0; i < n; i++) b[i] = (byte)(value >> (8 * (n - 1 - i)));
            return b;
        }

        static byte[] signedBytes(int value)
        {
            int n = (value >= -128 && value < 128) ? 1 : (value >= -32768 && value < 32768) ? 2 : (value >= -8388608 && value < 8388608) ? 3 : 4;
            byte[] b = new byte[n];
            for (int i = 0; i < n; i++) b[i] = (byte)(value >> (8 * (n - 1 - i)));
            return b;
        }

        static byte[] bigEndian(byte[] b)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }

        static byte[] dateBytes(object value)
        {
            if (value is BacnetDate)
            {
                BacnetDate d = (BacnetDate)value;
                return new[] { d.year, d.month, d.day, d.wday };
            }
            DateTime dt = (DateTime)value;
            return new[] { (byte)(dt.Year - 1900), (byte)dt.Month, (byte)dt.Day, (byte)(((int)dt.DayOfWeek + 6) % 7 + 1) };
        }

        static void encodeContent(EncodeBuffer buffer, byte tag, bool context, byte[] content)
        {
            encode_tag(buffer, tag, context, (uint)content.Length);
            buffer.Add(content);
        }

        public static void encode_context_unsigned(EncodeBuffer buffer, byte tag, uint value) { encodeContent(buffer, tag, true, unsignedBytes(value)); }

        public static void encode_context_object_id(EncodeBuffer buffer, byte tag, BacnetObjectId id) { encodeContent(buffer, tag, true, objectIdBytes(id)); }

        static byte[] objectIdBytes(BacnetObjectId id) { return bigEndian(BitConverter.GetBytes(((uint)id.type << 22) | (id.instance & 0x3FFFFF))); }

        public static void bacapp_encode_application_data(EncodeBuffer buffer, BacnetValue value)
        {
            byte tag = (byte)value.Tag;
            switch (value.Tag)
            {
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL:
                    encode_tag(buffer, tag, false, 0);
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN:
                    encode_tag(buffer, tag, false, Convert.ToBoolean(value.Value) ? 1u : 0u);
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED:
                    encodeContent(buffer, tag, false, unsignedBytes(Convert.ToUInt32(value.Value)));
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT:
                    encodeContent(buffer, tag, false, signedBytes(Convert.ToInt32(value.Value)));
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL:
                    encodeContent(buffer, tag, false, bigEndian(BitConverter.GetBytes(Convert.ToSingle(value.Value))));
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE:
                    encodeContent(buffer, tag, false, bigEndian(BitConverter.GetBytes(Convert.ToDouble(value.Value))));
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
                    byte[] text = Text.Encoding.UTF8.GetBytes((string)value.Value);
                    byte[] content = new byte[text.Length + 1];   // character set 0: UTF-8
                    Array.Copy(text, 0, content, 1, text.Length);
                    encodeContent(buffer, tag, false, content);
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DATE:
                    encodeContent(buffer, tag, false, dateBytes(value.Value));
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME:
                    DateTime t = (DateTime)value.Value;
                    encodeContent(buffer, tag, false, new[] { (byte)t.Hour, (byte)t.Minute, (byte)t.Second, (byte)(t.Millisecond / 10) });
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID:
                    encodeContent(buffer, tag, false, objectIdBytes((BacnetObjectId)value.Value));
                    break;
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_CALENDAR_ENTRY:
                    // A date list: each date is the [0] choice of a calendar entry.
                    foreach (object entry in ((BACnetCalendarEntry)value.Value).Entries)
                        encodeContent(buffer, 0, true, dateBytes(entry));
                    break;
                default:
                    // OCTET_STRING, BIT_STRING and the other tags not listed throw here, while the
                    // library encodes octet and bit strings.
                    throw new NotSupportedException(value.Tag.ToString());
            }
        }
    }

    /// <summary>Reads tagged BACnet data from a received message.</summary>
    internal class Decoder
    {
        readonly byte[] buf;
        public int Offset;
        public readonly int End;

        public Decoder(byte[] buf, int offset, int end)
        {
            this.buf = buf;
            Offset = offset;
            End = end;
        }

        public byte Byte() { return buf[Offset++]; }

        public bool AtEnd { get { return Offset >= End; } }

        /// <summary>The next tag without moving past it.</summary>
        public void Peek(out byte tag, out bool context, out bool opening, out bool closing, out uint length)
        {
            int start = Offset;
            Tag(out tag, out context, out opening, out closing, out length);
            Offset = start;
        }

        public void Tag(out byte tag, out bool context, out bool opening, out bool closing, out uint length)
        {
            byte first = Byte();
            tag = (byte)(first >> 4);
            if (tag == 15) tag = Byte();
            context = (first & 0x08) != 0;
            uint lvt = (uint)(first & 0x07);
            opening = context && lvt == 6;
            closing = context && lvt == 7;
            length = lvt;
            if (lvt == 5)
            {
                length = Byte();
                if (length == 254) length = ((uint)Byte() << 8) | Byte();
                else if (length == 255) length = ((uint)Byte() << 24) | ((uint)Byte() << 16) | ((uint)Byte() << 8) | Byte();
            }
        }

        public bool IsTag(byte tag, bool opening, bool closing)
        {
            if (AtEnd) return false;
            byte t; bool c, o, cl; uint l;
            Peek(out t, out c, out o, out cl, out l);
            return c && t == tag && o == opening && cl == closing;
        }

        public void Expect(byte tag, bool opening, bool closing)
        {
            if (!IsTag(tag, opening, closing)) throw new InvalidDataException("Expected tag " + tag);
            byte t; bool c, o, cl; uint l;
            Tag(out t, out c, out o, out cl, out l);
        }

        public uint Unsigned(uint length)
        {
            uint v = 0;
            for (int i = 0; i < length; i++) v = (v << 8) | Byte();
            return v;
        }

        public uint ContextUnsigned(byte tag)
        {
            byte t; bool c, o, cl; uint l;
            Tag(out t, out c, out o, out cl, out l);
            if (!c || t != tag) throw new InvalidDataException("Expected context tag " + tag);
            return Unsigned(l);
        }

        /// <summary>An optional context-tagged unsigned, such as an array index or a priority.</summary>
        public uint OptionalUnsigned(byte tag, uint absent)
        {
            if (AtEnd) return absent;
            byte t; bool c, o, cl; uint l;
            Peek(out t, out c, out o, out cl, out l);
            return (c && !o && !cl && t == tag) ? ContextUnsigned(tag) : absent;
        }

        public BacnetObjectId ObjectId(uint raw) { return new BacnetObjectId((BacnetObjectTypes)(raw >> 22), raw & 0x3FFFFF); }

        byte[] bytes(uint length)
        {
            byte[] b = new byte[length];
            Array.Copy(buf, Offset, b, 0, (int)length);
            Offset += (int)length;
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }

        BacnetDate bacnetDate() { return new BacnetDate(Byte(), Byte(), Byte(), Byte()); }

        object date()
        {
            BacnetDate d = bacnetDate();
            if (d.year == 255 || d.month == 0 || d.month > 12 || d.day == 0 || d.day > 31) return d;
            return new DateTime(1900 + d.year, d.month, d.day);
        }

        /// <summary>The next application-tagged value.</summary>
        public BacnetValue Next()
        {
            byte tag; bool context, opening, closing; uint length;
            Tag(out tag, out context, out opening, out closing, out length);
            return application(tag, length);
        }

        BacnetValue application(byte tag, uint length)
        {
            BacnetApplicationTags t = (BacnetApplicationTags)tag;
            switch (t)
            {
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_NULL: return new BacnetValue(t, null);
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_BOOLEAN: return new BacnetValue(t, length != 0);
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED: return new BacnetValue(t, Unsigned(length));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_SIGNED_INT:
                    uint raw = Unsigned(length);
                    int shift = 32 - 8 * (int)length;
                    return new BacnetValue(t, ((int)(raw << shift)) >> shift);
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL: return new BacnetValue(t, BitConverter.ToSingle(bytes(4), 0));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DOUBLE: return new BacnetValue(t, BitConverter.ToDouble(bytes(8), 0));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING:
                    Byte();   // character set
                    string s = Text.Encoding.UTF8.GetString(buf, Offset, (int)length - 1);
                    Offset += (int)length - 1;
                    return new BacnetValue(t, s);
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_DATE: return new BacnetValue(t, date());
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_TIME:
                    byte h = Byte(), m = Byte(), sec = Byte(), hundredths = Byte();
                    return new BacnetValue(t, new DateTime(1, 1, 1, h, m, sec, hundredths * 10));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID: return new BacnetValue(t, ObjectId(Unsigned(4)));
                default:
                    Offset += (int)length;
                    throw new InvalidDataException("Unknown application tag " + tag);
            }
        }

        /// <summary>
        /// The values up to the closing tag 'closingTag' (which is read too). Context dates (a date list)
        /// come back as one BACnetCalendarEntry value; each [0] list of a weekly schedule as one
        /// DAILY_SCHEDULE value holding its time/value pairs.
        /// </summary>
        public List<BacnetValue> Values(byte closingTag)
        {
            List<BacnetValue> values = new List<BacnetValue>();
            BACnetCalendarEntry dates = null;
            while (true)
            {
                byte tag; bool context, opening, closing; uint length;
                Tag(out tag, out context, out opening, out closing, out length);
                if (closing && tag == closingTag) break;
                if (!context)
                    values.Add(application(tag, length));
                else if (opening && tag == 0)
                    values.Add(new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_DAILY_SCHEDULE, Values(0)));
                else if (tag == 0 && length == 4)
                {
                    if (dates == null)
                    {
                        dates = new BACnetCalendarEntry();
                        values.Add(new BacnetValue(dates));
                    }
                    dates.Entries.Add(bacnetDate());
                }
                else throw new InvalidDataException("Unexpected context tag " + tag);
            }
            return values;
        }
    }
}
