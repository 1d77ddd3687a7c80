// Stand-in for the IPLocation library, which can't be had here: looks an IPv4 address up in a qqwry.dat file.
// The file: an 8-byte header (offsets of the first and last index entry); 7-byte index entries (start IP, 3-byte
// record offset) sorted by IP; records of end IP then country and area, GBK text ending in 0, where a leading
// byte 1 (both) or 2 (country only) redirects to a 3-byte offset.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace IPLocation
{
    public static class IPLocation
    {
        /// <summary>Country and area of ip, separated by a space.</summary>
        public static string IPLocate(string path, string ip)
        {
            byte[] data = File.ReadAllBytes(path);
            byte[] b = IPAddress.Parse(ip).GetAddressBytes();
            uint value = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
            int first = BitConverter.ToInt32(data, 0), last = BitConverter.ToInt32(data, 4);
            int lo = 0, hi = (last - first) / 7;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (BitConverter.ToUInt32(data, first + mid * 7) <= value) lo = mid; else hi = mid - 1;
            }
            int record = Offset(data, first + lo * 7 + 4);
            if (BitConverter.ToUInt32(data, record) < value) return "";
            int pos = record + 4;
            if (data[pos] == 1)
                pos = Offset(data, pos + 1);
            string country;
            int areaPos;
            if (data[pos] == 2)
            {
                country = Text(data, Offset(data, pos + 1), out _);
                areaPos = pos + 4;
            }
            else
                country = Text(data, pos, out areaPos);
            string area = Text(data, data[areaPos] == 1 || data[areaPos] == 2 ? Offset(data, areaPos + 1) : areaPos, out _);
            return (country + " " + area).Trim();
        }

        static int Offset(byte[] data, int pos)
        {
            return data[pos] | data[pos + 1] << 8 | data[pos + 2] << 16;
        }

        static string Text(byte[] data, int pos, out int end)
        {
            end = Array.IndexOf(data, (byte)0, pos);
            string text = pos == 0 ? "" : Encoding.GetEncoding("GBK").GetString(data, pos, end - pos);
            end++;
            return text;
        }
    }
}
