/*
 * Holds a progress value and a message for a device operation. Only setting Result raises a change
 * notification, through the inherited OnPropertyChanged; Message and the public Progress field
 * raise none.
 */
using System;

namespace SharpLib
{
    public class DeviceBaseStatus : ModuleNotifyBase
    {
        private string _message;
        public string Message { get { return _message; } set { _message = value; } }

        private string _result;
        public string Result { get { return _result; } set { _result = value; OnPropertyChanged("Result"); } }

        public double Progress;

        public DeviceBaseStatus(double progress, string message)
        {
            Progress = progress;
            Message = message;
        }
    }
}
