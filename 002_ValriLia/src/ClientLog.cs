/*
 * Reports client-side events to the server by building a FaultMessage and passing it to
 * App.UploadFaultMessage. Informational lines go out the same way with the tag Info. A Begin/End
 * pair times a long step by tag and reports its duration as an Info line.
 */
using System;
using ValriLia.ExceptionServiceReference;
using ValriLia.Web.QuarafenException;

namespace ValriLia
{
    public static class ClientLog
    {
        public static void Error(string tag, string message, Exception ex = null)
        {
            // Any failure while building or sending the report is swallowed, so logging never
            // throws into the caller.
            try
            {
                string text = message;
                if (ex != null)
                {
                    // Example: message "load failed" with an InvalidOperationException whose
                    // message is "bad state" gives "load failed | InvalidOperationException: bad
                    // state".
                    text += " | " + ex.GetType().Name + ": " + ex.Message;
                }

                FaultMessage msg = new FaultMessage()
                {
                    ExceptionType = tag,
                    Track = ex != null ? ex.StackTrace : null,
                    GuidName = Guid.NewGuid().ToString(),
                    IsBroken = "0",
                    Version = 8.9.ToString(),
                    Message = text,
                    ErrorCode = 0
                };
                App.UploadFaultMessage(msg);
            }
            catch
            {
            }
        }

        /// <summary>An informational line, sent the same way as an error report.</summary>
        public static void Info(string message)
        {
            Error("Info", message);
        }

        /// <summary>
        /// Start message and time per tag; it is shared across callers, so every access takes the
        /// lock.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, Tuple<string, DateTime>> longRuns = new System.Collections.Generic.Dictionary<string, Tuple<string, DateTime>>();

        /// <summary>Marks the start of a long step; EndLongRun with the same tag reports how long it took.</summary>
        public static void BeginLongRun(string tag, string message)
        {
            // A second Begin with the same tag replaces the earlier start.
            lock (longRuns) longRuns[tag] = Tuple.Create(message, DateTime.Now);
        }

        public static void EndLongRun(string tag)
        {
            Tuple<string, DateTime> run;
            lock (longRuns)
            {
                // An End without a matching Begin, or a second End for the same tag, reports
                // nothing.
                if (!longRuns.TryGetValue(tag, out run)) return;
                longRuns.Remove(tag);
            }
            // Reported outside the lock: tag "sync", message "db" and 1500 ms elapsed give "sync
            // db 1500ms".
            Info(tag + " " + run.Item1 + " " + (int)(DateTime.Now - run.Item2).TotalMilliseconds + "ms");
        }
    }
}
