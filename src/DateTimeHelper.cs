/*
 * Converts between epoch numbers and DateTime values: ConvertTimeStampToDateTime reads seconds
 * while ConvertToTimeStamp returns milliseconds, so one's output is not the other's input.
 */
using System;

namespace LorneMex
{
    public static class DateTimeHelper
    {
        public static DateTime ConvertTimeStampToDateTime(long timeStamp)
        {
            long longResult = timeStamp * TimeSpan.TicksPerSecond;//将timestamp转为C#格式      
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0);//当地时区            
            long lTime = startTime.Ticks + longResult;//相加其中1，970年1月1日0点 是格林尼治时间。 北京时间是1970年1月1日8点            
            var targetDt = new DateTime(lTime);//转为格式            
            // The offset is a fixed eight hours, not the machine's zone, so timeStamp 0 gives
            // 08:00 on the epoch day.
            targetDt = targetDt.AddHours(8);
            return targetDt;
        }
        public static long ConvertToTimeStamp(DateTime time)
        {
            // The epoch is treated as UTC and moved into local time, so a local time argument
            // yields milliseconds since the UTC epoch.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            TimeSpan t = (time - startTime);
            return (long)t.TotalMilliseconds;
        }
    }
}
