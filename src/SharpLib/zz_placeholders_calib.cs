using System;

namespace SharpLib
{
    /// <summary>
    /// Placeholder until the telemetry-index types are merged: what SibCalib2Control calls.
    /// </summary>
    public class Telem2InputIndexer
    {
        public int GroupId { get; set; }
        public int ChannelId { get; set; }

        public Telem2InputIndexer(int groupId, int channelId, int telemChannel)
        {
            GroupId = groupId;
            ChannelId = channelId;
        }

        public string GetName()
        {
            return GroupId + "." + ChannelId;
        }
    }
}
