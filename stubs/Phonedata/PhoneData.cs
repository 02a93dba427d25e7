// 替身（stand-in）：外部 Phonedata 库的小型替代实现，只含 CommonHelper 调用的成员，
// 按公开的 phone.dat 号段文件格式真实读取与查找。
using System;
using System.IO;
using System.Text;

namespace Phonedata
{
    /// <summary>
    /// 读取 phone.dat 号段文件并按号码前七位查询归属地
    /// </summary>
    public class PhoneData
    {
        private static readonly string[] CardTypeNames = { null, "移动", "联通", "电信", "电信虚拟运营商", "联通虚拟运营商", "移动虚拟运营商" };
        private const int IndexEntryLength = 9;
        private readonly byte[] data;
        private readonly int indexOffset;

        /// <summary>
        /// 号码记录
        /// </summary>
        public class PhoneRecord
        {
            public string PhoneNum { get; set; }
            public string Province { get; set; }
            public string City { get; set; }
            public string CardType { get; set; }
            public string AreaZon { get; set; }
        }

        /// <summary>
        /// 读取数据文件：4字节版本，4字节索引起始偏移，记录区，索引区
        /// </summary>
        /// <param name="path">phone.dat 路径</param>
        public PhoneData(string path)
        {
            data = File.ReadAllBytes(path);
            indexOffset = BitConverter.ToInt32(data, 4);
        }

        /// <summary>
        /// 查询号码归属地，号码前七位不是数字或不在索引中时只填号码
        /// </summary>
        /// <param name="phonenum">号码</param>
        /// <returns>号码记录</returns>
        public PhoneRecord Lookup(string phonenum)
        {
            PhoneRecord record = new PhoneRecord { PhoneNum = phonenum };
            if (phonenum.Length < 7)
            {
                return record;
            }
            int prefix = 0;
            for (int i = 0; i < 7; i++)
            {
                if (phonenum[i] < '0' || phonenum[i] > '9')
                {
                    return record;
                }
                prefix = prefix * 10 + (phonenum[i] - '0');
            }
            int low = 0;
            int high = (data.Length - indexOffset) / IndexEntryLength - 1;
            while (low <= high)
            {
                int mid = (low + high) / 2;
                int entry = indexOffset + mid * IndexEntryLength;
                int entryPrefix = BitConverter.ToInt32(data, entry);
                if (entryPrefix < prefix)
                {
                    low = mid + 1;
                }
                else if (entryPrefix > prefix)
                {
                    high = mid - 1;
                }
                else
                {
                    int recordOffset = BitConverter.ToInt32(data, entry + 4);
                    int recordEnd = Array.IndexOf(data, (byte)0, recordOffset);
                    string[] fields = Encoding.UTF8.GetString(data, recordOffset, recordEnd - recordOffset).Split('|');
                    byte cardType = data[entry + 8];
                    record.Province = fields[0];
                    record.City = fields[1];
                    record.AreaZon = fields[3];
                    record.CardType = cardType < CardTypeNames.Length ? CardTypeNames[cardType] : null;
                    return record;
                }
            }
            return record;
        }
    }
}
