/*
 * Builds sequential COMB GUIDs that carry their creation date and time in the last six bytes,
 * reads that timestamp back, and generates hierarchical codes made of fixed-width numeric
 * segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CybeTia.Utility
{
    public class StringDeal
    {
        #region COMB
        public static string NewCombGuid()
        {
            var guidArray = Guid.NewGuid().ToByteArray();
            // Bytes 10 and 11 hold days since the base date and bytes 12 to 15 hold local time of
            // day in steps of 3.333333 ms, both big-endian; they show as the last 12 hex digits of
            // the string form.
            var COMB_BASE_DATE = new DateTime(1900, 1, 1);
            var now = DateTime.Now;

            //计算日期部分参数
            var days = new TimeSpan(now.Ticks - COMB_BASE_DATE.Ticks);

            //计算时间部分参数
            var timeOfDay = new TimeSpan(now.Ticks - (new DateTime(now.Year, now.Month, now.Day).Ticks));

            //获得字节数组
            var daysArray = BitConverter.GetBytes(days.Days);
            // A full day is about 25,920,000 steps, which fits the four bytes kept; only the two
            // low bytes of the day count are kept, so it wraps after 65,535 days.
            var timeArray = BitConverter.GetBytes((long)(timeOfDay.TotalMilliseconds / 3.333333));
            //做Reverser，高位在前
            Array.Reverse(daysArray);
            Array.Reverse(timeArray);

            //复制Guid生成的字节数据，并用时间数据替换最后6字节
            Array.Copy(daysArray, daysArray.Length - 2, guidArray, guidArray.Length - 6, 2);
            Array.Copy(timeArray, timeArray.Length - 4, guidArray, guidArray.Length - 4, 4);

            //转换回Guid
            var result = new Guid(guidArray);
            return result.ToString();
        }
        public static DateTime GetDateFromCombGuid(string strGuid)
        {
            Guid guid = new Guid(strGuid);
            DateTime COMB_BASE_DATE = new DateTime(1900, 1, 1);

            byte[] daysArray = new byte[4];
            byte[] timeArray = new byte[4];

            var guidArray = guid.ToByteArray();

            //获取日期部分和时间部分字段，前四位（最高位）用0来填充
            Array.Copy(guidArray, guidArray.Length - 6, daysArray, 2, 2);
            // Example: days 0x1234 are stored as 12 34; copied to positions 2 and 3 of a zeroed
            // array and reversed, they become 34 12 00 00, which ToInt32 reads as 0x1234 on a
            // little-endian machine.
            Array.Copy(guidArray, guidArray.Length - 4, timeArray, 0, 4);
            //reverse
            Array.Reverse(daysArray);
            Array.Reverse(timeArray);

            int days = BitConverter.ToInt32(daysArray, 0);
            int miniSeconds = BitConverter.ToInt32(timeArray, 0);

            DateTime date = COMB_BASE_DATE.AddDays(days);

            // The time comes back accurate only to about 3.3 ms, as local time.
            date = date.AddMilliseconds(miniSeconds * 3.333333);

            return date;
        }
        #endregion

        /// <summary>
        /// 获取新的代码
        /// </summary>
        /// <param name="source">源</param>
        /// <param name="parentCode">父，可为空</param>
        /// <param name="length">段长度，默认为4</param>
        /// <returns></returns>
        public static string NewCode(IEnumerable<string> source, string parentCode, int length = 4)
        {
            string result = parentCode ?? "";
            string temp = null;
            if (source != null && source.Any())
            {
                int count = 1;
                while (true)
                {
                    // Example: parent "01", length 4, existing "010001" and "010002" gives
                    // "010003"; past 9999 the segment grows because PadLeft never truncates.
                    temp = result + count.ToString().PadLeft(length, '0');
                    if (!source.Any(item => item == temp)) { result = temp; break; }
                    count++;
                }

            }
            else
            {
                // A null or empty source yields the first segment, so parent "01" gives "010001";
                // a null parent counts as empty.
                result = result + "1".PadLeft(length, '0');
            }
            return result;
        }
    }
}
