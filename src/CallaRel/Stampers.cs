/*
 * Builds short timestamp strings for log lines: a Stampers instance starts a stopwatch when
 * constructed, and stampStr picks a format by sttyp, optionally appending milliseconds since
 * construction or the current managed thread id.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace CallaRel
{
    public class Stampers
    {
        public enum sttyp : byte { ST_NOTHING, ST_TIME_SECONDS_ONLY, ST_TIME_DATE, ST_TIME_DATE_UPTIME, ST_TIME_DATE_THREAD };

        private Stopwatch utsw;
        public string DateFmtWithBlank       = "HH:mm:ss.fff MM/dd/yy";
        public string TimeFmtSecondsOnly     = "ss.fff";

        public Stampers()
        {
            // Uptime in ST_TIME_DATE_UPTIME counts from here, so each instance has its own zero.
            utsw = Stopwatch.StartNew();
        }

        public string stampStr(sttyp stringType)
        {
            var retStr = string.Empty;

            switch (stringType)
            {
                // ST_NOTHING and unknown values both yield a single space rather than an empty
                // string.
                case sttyp.ST_NOTHING:
                    retStr = " ";
                    break;

                case sttyp.ST_TIME_SECONDS_ONLY:
                    retStr = DateTime.Now.ToString(TimeFmtSecondsOnly);
                    break;

                case sttyp.ST_TIME_DATE:
                    retStr = DateTime.Now.ToString(DateFmtWithBlank);
                    break;

                case sttyp.ST_TIME_DATE_UPTIME:
                    retStr = DateTime.Now.ToString(DateFmtWithBlank) + string.Format("  {0}", utsw.ElapsedMilliseconds);
                    break;

                case sttyp.ST_TIME_DATE_THREAD:
                    // X8 pads the id to eight hex digits, e.g. thread 10 shows as THR:0x0000000A.
                    retStr = DateTime.Now.ToString(DateFmtWithBlank) + string.Format(" THR:0x{0:X8}", Thread.CurrentThread.ManagedThreadId);
                    break;

                default:
                    retStr = " ";
                    break;
            }

            return retStr;
        }
    }
}
