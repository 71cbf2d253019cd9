/*
 * Decodes one device record from a byte buffer through the MS_Base readers in a fixed field order,
 * returning false at the first failed read. Two parts depend on the format version: an optional
 * string after the password and a trailing server id.
 */
using System;

namespace SharpLib
{
    public class MS_DeviceData : MS_Base
    {
        public int _nID;
        public int _nNumber;
        public int _nType;
        public int _nFlags;
        public string _strName;
        string _strDescr;
        string _strPassword;
        string _strSettings;
        string _strInfo;
        string _strUnknown;
        byte[] _pData;
        int m_nState;
        DateTime _CaptureDateTime;
        int _nOriginServerId_DeviceData;

        public MS_DeviceData()
        {
            

        }

        public bool LoadBytes(byte[] inBuf, ref int idx, UInt32 pcnVersion, bool tryWithoutStrUnknown)
        {
            if (!LoadBytes_Int32(inBuf, ref idx, ref _nID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nType))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nFlags))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strName))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strDescr))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strPassword))
                return false;

            // _strUnknown is read only when the version is neither 0x00040006 nor 0x00040007 and
            // tryWithoutStrUnknown is false. Example: 0x00040008 with the flag false reads it, and
            // 0x00040007 never does. Every later field's position depends on this choice.
            if ((pcnVersion != 0x00040006) &&
                (pcnVersion != 0x00040007) &&
                (tryWithoutStrUnknown == false)
               )
                if (!LoadBytes_String(inBuf, ref idx, ref _strUnknown))
                    return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strSettings))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strInfo))
                return false;

            if (!LoadBytes_Data(inBuf, ref idx, ref _pData))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref m_nState))
                return false;

            if (!LoadBytes_Time(inBuf, ref idx, ref _CaptureDateTime))
                return false;

            // The trailing Int32 exists only from 0x00040009; older versions leave the field
            // unchanged.
            if (pcnVersion >= 0x00040009)
            {
                if (!LoadBytes_Int32(inBuf, ref idx, ref _nOriginServerId_DeviceData))
                    return false;
            }

            return true;
        }
    }
}
