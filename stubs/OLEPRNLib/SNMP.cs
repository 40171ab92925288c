// Stand-in for the SNMP component class of Windows' OLE printer library (oleprn.dll), which
// cannot be had outside Windows and is not served as a package. It is a small SNMP v1 client over
// UDP (BER encoding, GET and GETNEXT) with the members this program calls through ISNMP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace OLEPRNLib
{
    public class SNMP : ISNMP
    {
        private UdpClient client;
        private IPEndPoint agent;
        private string community;
        private int retry;
        private int request_id = new Random().Next(1, int.MaxValue / 2);

        /// <summary>
        /// Retry is the number of repeated requests after a timeout, timeout the wait for each
        /// answer in milliseconds; both as the config strings give them.
        /// </summary>
        public void Open(string bstrHost, string bstrCommunity, object varRetry, object varTimeout)
        {
            Close();
            IPAddress address;
            if (!IPAddress.TryParse(bstrHost, out address))
            {
                address = Dns.GetHostAddresses(bstrHost).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            agent = new IPEndPoint(address, 161);
            community = bstrCommunity;
            retry = Convert.ToInt32(varRetry);
            client = new UdpClient(AddressFamily.InterNetwork);
            client.Client.ReceiveTimeout = Convert.ToInt32(varTimeout);
        }

        /// <summary>
        /// OCTET STRING, OID and IpAddress come back as string; INTEGER, Counter32, Gauge32 and
        /// TimeTicks as int. Throws on a timeout, an error status or a missing object.
        /// </summary>
        public object Get(string bstrOID)
        {
            return request(0xA0, bstrOID).Value;
        }

        /// <summary>
        /// Walks the subtree below varTree with GETNEXT and returns object[2, n]: row 0 the names
        /// (the numeric OIDs), row 1 the values.
        /// </summary>
        public dynamic GetTree(string varTree)
        {
            List<KeyValuePair<string, object>> found = new List<KeyValuePair<string, object>>();
            string root = varTree.Trim('.');
            string current = root;
            while (true)
            {
                KeyValuePair<string, object> next;
                try
                {
                    next = request(0xA1, current);
                }
                catch (SnmpEndException)
                {
                    break;
                }
                // The walk ends where the agent leaves the subtree or stops advancing.
                if (!next.Key.StartsWith(root + ".") || compare_oid(next.Key, current) <= 0)
                {
                    break;
                }
                found.Add(next);
                current = next.Key;
            }
            object[,] tree = new object[2, found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                tree[0, i] = found[i].Key;
                tree[1, i] = found[i].Value;
            }
            return tree;
        }

        public void Close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        /// <summary>
        /// Returns the numeric parts of a dotted OID as object[].
        /// </summary>
        public dynamic OIDFromString(string bstrOID)
        {
            return parse_oid(bstrOID).Select(part => (object)part).ToArray();
        }

        /// <summary>
        /// The agent has no such object, or a walk reached the end of its MIB.
        /// </summary>
        private class SnmpEndException : Exception
        {
            public SnmpEndException(string message) : base(message) { }
        }

        private KeyValuePair<string, object> request(byte pdu_type, string oid)
        {
            if (client == null)
            {
                throw new InvalidOperationException("SNMP session is not open.");
            }
            int id = ++request_id;
            byte[] varbind = tlv(0x30, tlv(0x06, encode_oid(oid)).Concat(new byte[] { 0x05, 0x00 }).ToArray());
            byte[] pdu = tlv(pdu_type, tlv(0x02, encode_int(id)).Concat(tlv(0x02, encode_int(0))).Concat(tlv(0x02, encode_int(0))).Concat(tlv(0x30, varbind)).ToArray());
            byte[] message = tlv(0x30, tlv(0x02, encode_int(0)).Concat(tlv(0x04, System.Text.Encoding.Default.GetBytes(community))).Concat(pdu).ToArray());

            for (int attempt = 0; attempt <= retry; attempt++)
            {
                client.Send(message, message.Length, agent);
                DateTime deadline = DateTime.Now.AddMilliseconds(client.Client.ReceiveTimeout);
                while (DateTime.Now < deadline)
                {
                    byte[] answer;
                    try
                    {
                        IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                        answer = client.Receive(ref sender);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        break;
                    }
                    KeyValuePair<string, object>? result = parse_response(answer, id);
                    if (result.HasValue)
                    {
                        return result.Value;
                    }
                }
            }
            throw new TimeoutException("no SNMP answer from " + agent + " for " + oid);
        }

        /// <summary>
        /// Returns null for an answer to another request and throws for an error status.
        /// </summary>
        private static KeyValuePair<string, object>? parse_response(byte[] data, int id)
        {
            byte[] message, field, pdu, varbinds, varbind, name, value;
            int pos = 0;
            read_tlv(data, ref pos, out message);
            pos = 0;
            read_tlv(message, ref pos, out field);
            read_tlv(message, ref pos, out field);
            byte pdu_tag = read_tlv(message, ref pos, out pdu);
            pos = 0;
            read_tlv(pdu, ref pos, out field);
            if (pdu_tag != 0xA2 || decode_int(field) != id)
            {
                return null;
            }
            read_tlv(pdu, ref pos, out field);
            long error_status = decode_int(field);
            read_tlv(pdu, ref pos, out field);
            read_tlv(pdu, ref pos, out varbinds);
            if (error_status == 2)
            {
                throw new SnmpEndException("noSuchName");
            }
            if (error_status != 0)
            {
                throw new InvalidOperationException("SNMP error status " + error_status);
            }
            pos = 0;
            read_tlv(varbinds, ref pos, out varbind);
            pos = 0;
            read_tlv(varbind, ref pos, out name);
            byte tag = read_tlv(varbind, ref pos, out value);
            string oid = decode_oid(name);
            switch (tag)
            {
                case 0x02:
                    return new KeyValuePair<string, object>(oid, (int)decode_int(value));
                case 0x04:
                    return new KeyValuePair<string, object>(oid, System.Text.Encoding.Default.GetString(value).TrimEnd('\0'));
                case 0x06:
                    return new KeyValuePair<string, object>(oid, decode_oid(value));
                case 0x40:
                    return new KeyValuePair<string, object>(oid, string.Join(".", value));
                case 0x41:
                case 0x42:
                case 0x43:
                    return new KeyValuePair<string, object>(oid, unchecked((int)(uint)decode_int(value)));
                case 0x80:
                case 0x81:
                case 0x82:
                    throw new SnmpEndException("no such object: " + oid);
                default:
                    return new KeyValuePair<string, object>(oid, BitConverter.ToString(value));
            }
        }

        private static byte read_tlv(byte[] data, ref int pos, out byte[] value)
        {
            byte tag = data[pos++];
            int length = data[pos++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[pos++];
                }
            }
            value = new byte[length];
            Array.Copy(data, pos, value, 0, length);
            pos += length;
            return tag;
        }

        private static byte[] tlv(byte tag, byte[] value)
        {
            List<byte> result = new List<byte> { tag };
            if (value.Length >= 0x100)
            {
                result.AddRange(new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length });
            }
            else if (value.Length >= 0x80)
            {
                result.AddRange(new byte[] { 0x81, (byte)value.Length });
            }
            else
            {
                result.Add((byte)value.Length);
            }
            result.AddRange(value);
            return result.ToArray();
        }

        private static byte[] encode_int(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && bytes[0] < 0x80) && !(value == -1 && bytes[0] >= 0x80));
            return bytes.ToArray();
        }

        // Two's complement; Counter32, Gauge32 and TimeTicks carry a leading 0x00 where needed.
        private static long decode_int(byte[] value)
        {
            long result = value.Length > 0 && value[0] >= 0x80 ? -1 : 0;
            foreach (byte b in value)
            {
                result = (result << 8) | b;
            }
            return result;
        }

        private static uint[] parse_oid(string oid)
        {
            return oid.Trim('.').Split('.').Select(uint.Parse).ToArray();
        }

        private static byte[] encode_oid(string oid)
        {
            uint[] parts = parse_oid(oid);
            List<byte> result = new List<byte> { (byte)(parts[0] * 40 + parts[1]) };
            foreach (uint part in parts.Skip(2))
            {
                List<byte> chunk = new List<byte> { (byte)(part & 0x7F) };
                for (uint rest = part >> 7; rest > 0; rest >>= 7)
                {
                    chunk.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                }
                result.AddRange(chunk);
            }
            return result.ToArray();
        }

        private static string decode_oid(byte[] value)
        {
            List<uint> parts = new List<uint> { (uint)(value[0] / 40), (uint)(value[0] % 40) };
            uint current = 0;
            for (int i = 1; i < value.Length; i++)
            {
                current = (current << 7) | (uint)(value[i] & 0x7F);
                if ((value[i] & 0x80) == 0)
                {
                    parts.Add(current);
                    current = 0;
                }
            }
            return string.Join(".", parts);
        }

        private static int compare_oid(string first, string second)
        {
            uint[] a = parse_oid(first);
            uint[] b = parse_oid(second);
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }
    }
}
