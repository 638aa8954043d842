// Stand-in for the System.IO.BACnet library (no registry serves it): BACnet/IP over UDP on this machine,
// the client's confirmed requests and Who-Is, and the serving side that the BaCSharp stand-in hangs its
// devices on.
using System.Collections.Generic;
using System.IO.BACnet.Serialize;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace System.IO.BACnet
{
    /// <summary>
    /// UDP transport. Non-exclusive: a listener on the shared port (address reuse) receives broadcasts,
    /// and a private ephemeral socket sends requests and receives their replies. Exclusive: the given
    /// port alone. Broadcasts go to the loopback broadcast address on the shared port.
    /// </summary>
    public class BacnetIpUdpProtocolTransport
    {
        /// <summary>
        /// The loopback broadcast address keeps Who-Is and I-Am among processes on this machine.
        /// The library broadcasts on the network the transport is bound to.
        /// </summary>
        public static readonly IPAddress BroadcastAddress = IPAddress.Parse("127.255.255.255");

        readonly int port;
        readonly bool exclusive;
        readonly IPAddress local;
        Socket shared, unicast;

        /// <summary>The port of the private socket (the given port when exclusive), known after Start.</summary>
        public int LocalPort { get; private set; }

        internal event Action<byte[], int, IPEndPoint> MessageReceived;

        /// <summary>
        /// This stub accepts dontFragment and maxPayload but ignores them. The library applies them
        /// to its socket and to the size of the messages it builds.
        /// </summary>
        public BacnetIpUdpProtocolTransport(int port, bool useExclusivePort = false, bool dontFragment = false, int maxPayload = 1472, string localEndpointIp = "")
        {
            this.port = port;
            exclusive = useExclusivePort;
            local = string.IsNullOrEmpty(localEndpointIp) ? IPAddress.Any : IPAddress.Parse(localEndpointIp);
        }

        public void Start()
        {
            if (!exclusive) listen(shared = bind(port, true));
            unicast = bind(exclusive ? port : 0, false);
            unicast.EnableBroadcast = true;
            LocalPort = ((IPEndPoint)unicast.LocalEndPoint).Port;
            listen(unicast);
        }

        Socket bind(int p, bool reuse)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Set either way: Mono turns address reuse on by default, and a private socket that shared
            // its port with another would miss its replies.
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, reuse);
            s.Bind(new IPEndPoint(local, p));
            return s;
        }

        void listen(Socket s)
        {
            Thread t = new Thread(() =>
            {
                byte[] buf = new byte[65536];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int n;
                    try { n = s.ReceiveFrom(buf, ref from); }
                    catch (SocketException) { continue; }   // e.g. an ICMP "port unreachable" from an earlier send
                    catch (ObjectDisposedException) { return; }
                    byte[] message = new byte[n];
                    Array.Copy(buf, message, n);
                    Action<byte[], int, IPEndPoint> handler = MessageReceived;
                    if (handler != null) handler(message, n, (IPEndPoint)from);
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        internal void Send(byte[] message, IPEndPoint to)
        {
            try { unicast.SendTo(message, to); }
            catch (SocketException) { }   // nobody there: the request times out
        }

        internal void SendBroadcast(byte[] message) { Send(message, new IPEndPoint(BroadcastAddress, port)); }

        /// <summary>Closes the sockets; their receiving threads end.</summary>
        public void Dispose()
        {
            if (shared != null) shared.Close();
            if (unicast != null) unicast.Close();
        }
    }

    /// <summary>A device that a BacnetClient serves: it answers reads and writes of its objects.</summary>
    public interface IBacnetDevice
    {
        uint DeviceId { get; }
        bool ReadProperty(BacnetObjectId objectId, BacnetPropertyIds propertyId, out IList<BacnetValue> values);
        bool WriteProperty(BacnetObjectId objectId, BacnetPropertyIds propertyId, IList<BacnetValue> values, uint priority);
    }

    public class BacnetClient
    {
        public delegate void IamHandler(BacnetClient sender, BacnetAddress adr, uint device_id, uint max_apdu, BacnetSegmentations segmentation, ushort vendor_id);
        public event IamHandler OnIam;

        const byte PDU_CONFIRMED = 0x00, PDU_UNCONFIRMED = 0x10, PDU_SIMPLE_ACK = 0x20, PDU_COMPLEX_ACK = 0x30, PDU_ERROR = 0x50, PDU_REJECT = 0x60;
        const byte SERVICE_I_AM = 0, SERVICE_WHO_IS = 8;
        const uint MAX_APDU = 1476;
        const int I_AM_DELAY_MIN = 500, I_AM_DELAY_SPREAD = 500;   // [ms]

        class Pending
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public bool Ok;
            public Decoder Reply;
        }

        readonly BacnetIpUdpProtocolTransport transport;
        readonly Dictionary<byte, Pending> pending = new Dictionary<byte, Pending>();
        byte nextInvokeId;
        IBacnetDevice device;

        /// <summary>Milliseconds to wait for a reply to each try.</summary>
        public int Timeout { get; set; }
        /// <summary>How many times an unanswered request is sent again.</summary>
        public int Retries { get; set; }
        /// <summary>The priority sent with WriteProperty (1-16); 0 sends none, which the device takes as 16.</summary>
        public uint WritePriority { get; set; }

        public BacnetClient(BacnetIpUdpProtocolTransport transport, int timeout = 1000, int retries = 3)
        {
            this.transport = transport;
            Timeout = timeout;
            Retries = retries;
        }

        public void Start()
        {
            transport.MessageReceived += onMessage;
            transport.Start();
        }

        public void Dispose() { transport.Dispose(); }

        /// <summary>Answers Who-Is, reads and writes for this device from now on.</summary>
        public void Serve(IBacnetDevice device) { this.device = device; }

        public EncodeBuffer GetEncodeBuffer(int startOffset) { return new EncodeBuffer { offset = startOffset }; }

        // ---- framing: BVLC, then an NPDU without routing information, then the APDU ----

        static EncodeBuffer message(bool broadcast, bool expectingReply)
        {
            EncodeBuffer b = new EncodeBuffer();
            b.Add(new byte[] { 0x81, (byte)(broadcast ? 0x0B : 0x0A), 0, 0, 0x01, (byte)(expectingReply ? 0x04 : 0x00) });
            return b;
        }

        static byte[] finish(EncodeBuffer b)
        {
            b.buffer[2] = (byte)(b.offset >> 8);
            b.buffer[3] = (byte)b.offset;
            return b.ToArray();
        }

        void onMessage(byte[] buf, int n, IPEndPoint from)
        {
            // This stub drops any message whose NPDU carries routing fields (control bits 0x20 or
            // 0x08), and the checks below drop segmented PDUs. The library accepts routed messages
            // and reassembles segmented replies.
            if (n < 8 || buf[0] != 0x81 || buf[4] != 0x01 || (buf[5] & 0x28) != 0) return;
            byte pdu = (byte)(buf[6] & 0xF0);
            try
            {
                if (pdu == PDU_CONFIRMED && device != null && (buf[6] & 0x08) == 0)
                    serve(buf[8], (BacnetConfirmedServices)buf[9], new Decoder(buf, 10, n), from);
                else if (pdu == PDU_UNCONFIRMED && buf[7] == SERVICE_WHO_IS && device != null)
                    answerWhoIs(new Decoder(buf, 8, n), from);
                else if (pdu == PDU_UNCONFIRMED && buf[7] == SERVICE_I_AM)
                    receiveIam(new Decoder(buf, 8, n), from);
                else if (pdu == PDU_SIMPLE_ACK || pdu == PDU_COMPLEX_ACK || pdu >= PDU_ERROR)
                {
                    Pending p;
                    lock (pending)
                        if (!pending.TryGetValue(buf[7], out p)) return;
                    p.Ok = pdu == PDU_SIMPLE_ACK || (pdu == PDU_COMPLEX_ACK && (buf[6] & 0x08) == 0);
                    p.Reply = new Decoder(buf, pdu == PDU_COMPLEX_ACK ? 9 : 8, n);
                    p.Done.Set();
                }
            }
            catch (Exception) { }   // a malformed message is dropped
        }

        // ---- the client's requests ----

        bool request(BacnetAddress adr, BacnetConfirmedServices service, Action<EncodeBuffer> body, out Decoder reply)
        {
            reply = null;
            Pending p = new Pending();
            byte id;
            lock (pending)
            {
                id = nextInvokeId++;
                pending[id] = p;
            }
            try
            {
                EncodeBuffer b = message(false, true);
                b.Add(new byte[] { PDU_CONFIRMED, 0x05, id, (byte)service });
                body(b);
                byte[] bytes = finish(b);
                for (int i = 0; i <= Retries; i++)
                {
                    transport.Send(bytes, adr.EndPoint);
                    if (p.Done.WaitOne(Timeout))
                    {
                        reply = p.Reply;
                        return p.Ok;
                    }
                }
                return false;
            }
            finally
            {
                lock (pending) pending.Remove(id);
            }
        }

        /// <summary>
        /// This stub's Who-Is takes no instance range and no receiver, so it always goes out as an
        /// unbounded broadcast. The library's WhoIs takes optional low and high limits and a target
        /// address.
        /// </summary>
        public void WhoIs()
        {
            EncodeBuffer b = message(true, false);
            b.Add(new byte[] { PDU_UNCONFIRMED, SERVICE_WHO_IS });
            transport.SendBroadcast(finish(b));
        }

        void receiveIam(Decoder d, IPEndPoint from)
        {
            List<BacnetValue> v = new List<BacnetValue>();
            while (!d.AtEnd) v.Add(d.Next());
            IamHandler handler = OnIam;
            if (handler != null)
                handler(this, new BacnetAddress(from), ((BacnetObjectId)v[0].Value).instance, (uint)v[1].Value, (BacnetSegmentations)(uint)v[2].Value, (ushort)(uint)v[3].Value);
        }

        static void encodeValues(EncodeBuffer b, byte tag, IEnumerable<BacnetValue> values)
        {
            ASN1.encode_opening_tag(b, tag);
            foreach (BacnetValue v in values) ASN1.bacapp_encode_application_data(b, v);
            ASN1.encode_closing_tag(b, tag);
        }

        static void encodeIndex(EncodeBuffer b, byte tag, uint arrayIndex)
        {
            if (arrayIndex != ASN1.BACNET_ARRAY_ALL) ASN1.encode_context_unsigned(b, tag, arrayIndex);
        }

        /// <summary>
        /// This stub ignores invokeId, here and in ReadPropertyMultipleRequest, and always takes
        /// the next ID from nextInvokeId. The library uses a nonzero invokeId it is given as the
        /// request's invoke ID.
        /// </summary>
        public bool ReadPropertyRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, out IList<BacnetValue> valueList, byte invokeId = 0, uint arrayIndex = ASN1.BACNET_ARRAY_ALL)
        {
            valueList = null;
            Decoder d;
            if (!request(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY, b =>
            {
                ASN1.encode_context_object_id(b, 0, objectId);
                ASN1.encode_context_unsigned(b, 1, (uint)propertyId);
                encodeIndex(b, 2, arrayIndex);
            }, out d)) return false;
            d.ContextUnsigned(0);
            d.ContextUnsigned(1);
            d.OptionalUnsigned(2, 0);
            d.Expect(3, true, false);
            valueList = d.Values(3);
            return true;
        }

        public bool ReadPropertyMultipleRequest(BacnetAddress adr, IList<BacnetReadAccessSpecification> properties, out IList<BacnetReadAccessResult> values, byte invokeId = 0)
        {
            values = null;
            Decoder d;
            if (!request(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROP_MULTIPLE, b =>
            {
                foreach (BacnetReadAccessSpecification spec in properties)
                {
                    ASN1.encode_context_object_id(b, 0, spec.objectIdentifier);
                    ASN1.encode_opening_tag(b, 1);
                    foreach (BacnetPropertyReference r in spec.propertyReferences)
                    {
                        ASN1.encode_context_unsigned(b, 0, r.propertyIdentifier);
                        encodeIndex(b, 1, r.propertyArrayIndex);
                    }
                    ASN1.encode_closing_tag(b, 1);
                }
            }, out d)) return false;
            List<BacnetReadAccessResult> results = new List<BacnetReadAccessResult>();
            while (!d.AtEnd)
            {
                BacnetObjectId id = d.ObjectId(d.ContextUnsigned(0));
                List<BacnetPropertyValue> pvs = new List<BacnetPropertyValue>();
                d.Expect(1, true, false);
                while (!d.IsTag(1, false, true))
                {
                    BacnetPropertyValue pv = new BacnetPropertyValue();
                    pv.property = new BacnetPropertyReference(d.ContextUnsigned(2), d.OptionalUnsigned(3, ASN1.BACNET_ARRAY_ALL));
                    bool ok = d.IsTag(4, true, false);
                    d.Expect((byte)(ok ? 4 : 5), true, false);
                    List<BacnetValue> v = d.Values((byte)(ok ? 4 : 5));
                    pv.value = ok ? v : new List<BacnetValue>();
                    pvs.Add(pv);
                }
                d.Expect(1, false, true);
                results.Add(new BacnetReadAccessResult(id, pvs));
            }
            values = results;
            return true;
        }

        public bool WritePropertyRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, IEnumerable<BacnetValue> valueList)
        {
            uint priority = WritePriority;
            Decoder d;
            return request(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY, b =>
            {
                ASN1.encode_context_object_id(b, 0, objectId);
                ASN1.encode_context_unsigned(b, 1, (uint)propertyId);
                encodeValues(b, 3, valueList);
                if (priority >= 1 && priority <= 16) ASN1.encode_context_unsigned(b, 4, priority);
            }, out d);
        }

        public bool WritePropertyMultipleRequest(BacnetAddress adr, ICollection<BacnetReadAccessResult> valueRefs)
        {
            uint priority = WritePriority;
            Decoder d;
            return request(adr, BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROP_MULTIPLE, b =>
            {
                foreach (BacnetReadAccessResult r in valueRefs)
                {
                    ASN1.encode_context_object_id(b, 0, r.objectIdentifier);
                    ASN1.encode_opening_tag(b, 1);
                    foreach (BacnetPropertyValue pv in r.values)
                    {
                        ASN1.encode_context_unsigned(b, 0, pv.property.propertyIdentifier);
                        encodeIndex(b, 1, pv.property.propertyArrayIndex);
                        encodeValues(b, 2, pv.value);
                        uint p = pv.priority != 0 ? pv.priority : priority;
                        if (p >= 1 && p <= 16) ASN1.encode_context_unsigned(b, 3, p);
                    }
                    ASN1.encode_closing_tag(b, 1);
                }
            }, out d);
        }

        /// <summary>Sends the object and property IDs followed by the caller's encoded bytes as they are.</summary>
        public bool RawEncodedDecodedPropertyConfirmedRequest(BacnetAddress adr, BacnetObjectId objectId, BacnetPropertyIds propertyId, BacnetConfirmedServices serviceId, ref byte[] inOutBuffer)
        {
            // This stub discards the reply's data and leaves inOutBuffer holding the bytes that
            // were sent. The library passes the reply back through this ref argument.
            byte[] raw = inOutBuffer;
            Decoder d;
            return request(adr, serviceId, b =>
            {
                ASN1.encode_context_object_id(b, 0, objectId);
                ASN1.encode_context_unsigned(b, 1, (uint)propertyId);
                b.Add(raw);
            }, out d);
        }

        // ---- the serving side ----

        void answerWhoIs(Decoder d, IPEndPoint from)
        {
            uint low = d.OptionalUnsigned(0, 0), high = d.OptionalUnsigned(1, 0x3FFFFF);
            if (device.DeviceId < low || device.DeviceId > high) return;
            EncodeBuffer b = message(false, false);
            b.Add(new byte[] { PDU_UNCONFIRMED, SERVICE_I_AM });
            ASN1.bacapp_encode_application_data(b, new BacnetValue(new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, device.DeviceId)));
            ASN1.bacapp_encode_application_data(b, new BacnetValue(MAX_APDU));
            ASN1.bacapp_encode_application_data(b, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, (uint)BacnetSegmentations.SEGMENTATION_NONE));
            ASN1.bacapp_encode_application_data(b, new BacnetValue(0u));
            // Devices spread their answers to a broadcast over a moment rather than all answering at once,
            // and answer late enough for a window that asked while it was still opening to take them.
            byte[] iAm = finish(b);
            Task.Delay(I_AM_DELAY_MIN + new Random((int)device.DeviceId).Next(I_AM_DELAY_SPREAD)).ContinueWith(t => transport.Send(iAm, from));
        }

        void serve(byte invokeId, BacnetConfirmedServices service, Decoder d, IPEndPoint from)
        {
            EncodeBuffer ack = message(false, false);
            ack.Add(new byte[] { PDU_COMPLEX_ACK, invokeId, (byte)service });
            bool ok, complex = true;
            try
            {
                switch (service)
                {
                    case BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROPERTY:
                        ok = serveRead(d, ack);
                        break;
                    case BacnetConfirmedServices.SERVICE_CONFIRMED_READ_PROP_MULTIPLE:
                        ok = true;
                        while (ok && !d.AtEnd)
                        {
                            BacnetObjectId id = d.ObjectId(d.ContextUnsigned(0));
                            ASN1.encode_context_object_id(ack, 0, id);
                            ASN1.encode_opening_tag(ack, 1);
                            d.Expect(1, true, false);
                            while (ok && !d.IsTag(1, false, true))
                            {
                                uint property = d.ContextUnsigned(0);
                                d.OptionalUnsigned(1, 0);
                                IList<BacnetValue> values;
                                ok = device.ReadProperty(id, (BacnetPropertyIds)property, out values);
                                ASN1.encode_context_unsigned(ack, 2, property);
                                if (ok) encodeValues(ack, 4, values);
                            }
                            d.Expect(1, false, true);
                            ASN1.encode_closing_tag(ack, 1);
                        }
                        break;
                    case BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROPERTY:
                        complex = false;
                        ok = serveWrite(d);
                        break;
                    case BacnetConfirmedServices.SERVICE_CONFIRMED_WRITE_PROP_MULTIPLE:
                        complex = false;
                        ok = true;
                        while (ok && !d.AtEnd)
                        {
                            BacnetObjectId id = d.ObjectId(d.ContextUnsigned(0));
                            d.Expect(1, true, false);
                            while (ok && !d.IsTag(1, false, true))
                            {
                                uint property = d.ContextUnsigned(0);
                                d.OptionalUnsigned(1, 0);
                                d.Expect(2, true, false);
                                List<BacnetValue> values = d.Values(2);
                                ok = device.WriteProperty(id, (BacnetPropertyIds)property, values, d.OptionalUnsigned(3, 16));
                            }
                            d.Expect(1, false, true);
                        }
                        break;
                    default:
                        reply(from, PDU_REJECT, invokeId, 9);   // unrecognized service
                        return;
                }
            }
            catch (Exception) { ok = false; }
            if (!ok)
            {
                EncodeBuffer error = message(false, false);
                error.Add(new byte[] { PDU_ERROR, invokeId, (byte)service });
                ASN1.bacapp_encode_application_data(error, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, 1u));    // class: object
                ASN1.bacapp_encode_application_data(error, new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, 31u));   // code: unknown object
                transport.Send(finish(error), from);
            }
            else if (complex) transport.Send(finish(ack), from);
            else reply(from, PDU_SIMPLE_ACK, invokeId, (byte)service);
        }

        void reply(IPEndPoint to, byte pdu, byte invokeId, byte last)
        {
            EncodeBuffer b = message(false, false);
            b.Add(new byte[] { pdu, invokeId, last });
            transport.Send(finish(b), to);
        }

        bool serveRead(Decoder d, EncodeBuffer ack)
        {
            BacnetObjectId id = d.ObjectId(d.ContextUnsigned(0));
            uint property = d.ContextUnsigned(1);
            IList<BacnetValue> values;
            if (!device.ReadProperty(id, (BacnetPropertyIds)property, out values)) return false;
            ASN1.encode_context_object_id(ack, 0, id);
            ASN1.encode_context_unsigned(ack, 1, property);
            encodeValues(ack, 3, values);
            return true;
        }

        bool serveWrite(Decoder d)
        {
            BacnetObjectId id = d.ObjectId(d.ContextUnsigned(0));
            uint property = d.ContextUnsigned(1);
            d.OptionalUnsigned(2, 0);
            d.Expect(3, true, false);
            List<BacnetValue> values = d.Values(3);
            return device.WriteProperty(id, (BacnetPropertyIds)property, values, d.OptionalUnsigned(4, 16));
        }
    }
}
