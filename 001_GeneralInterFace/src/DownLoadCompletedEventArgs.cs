/*
 * Event data carrying a finished download's stream or its error message.
 */
using System;

namespace GeneralInterFace
{
    public class DownloadCompletedEventArgs : EventArgs
    {
        public System.IO.Stream Result { get; set; }
        public string ErrorMessage { get; set; }
    }
}
