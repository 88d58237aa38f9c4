using System;
using ValriLia.ExceptionServiceReference;
using ValriLia.Web.QuarafenException;

namespace ValriLia
{
    public static class ClientLog
    {
        /// <summary>
        /// This never throws, because any failure in building or sending the report is swallowed.
        /// That makes it usable inside catch blocks. Each report gets a new GUID and the fixed
        /// version string.
        /// </summary>
        public static void Error(string tag, string message, Exception ex = null)
        {
            try
            {
                string text = message;
                if (ex != null)
                {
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
    }
}
