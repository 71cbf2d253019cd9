/*
 * Decodes one object record from a byte buffer through the MS_Base readers. The field order
 * depends on the format version and on two caller flags that decide whether an extra string and a
 * GUID string are present. After the settings string it also rejects records whose settings have
 * one particular shape, returning false as it does for any failed read.
 */
using System;

namespace SharpLib
{
    public class MS_ObjectData : MS_Base
    {
        public int _nID;
        public int _nGroup;
        int _nNumber;
        int _nExternalNumber;
        public int _nDeviceID;
        int _nPartition;
        int _nType;
        int _nFlags;
        int _nTimeout;
        int _nScheduleInterval;
        public string _strName;
        string _strUnknown;
        string _strDescr;
        string _strPassword;
        public string _strSettings;
        string _strGUID;
        //вторая версия - новый GUID
        byte[] _pData;
        public int _nState;
        int _nStateMask;
        public int _nDynamicState;
        int _nMessageID;
        int _nKey;
        DateTime _CaptureDateTime;
        int _nOriginServerId_ObjectData;

        public MS_ObjectData()
        {
            

        }

        /// <summary>
        /// On false, idx already sits past the consumed bytes, so a retry with other flags must
        /// restart from a position saved before the call.
        /// </summary>
        public bool LoadBytes(byte[] inBuf, ref int idx, UInt32 pcnVersion, bool tryWithoutGuid, bool tryWithoutUnknown)
        {
            if (!LoadBytes_Int32(inBuf, ref idx, ref _nID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nGroup))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nExternalNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDeviceID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nPartition))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nType))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nFlags))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nTimeout))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nScheduleInterval))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strName))
                return false;

            // Version 0x00040008 always carries the GUID whatever tryWithoutGuid says. The
            // parameter is a by-value copy, so the caller's variable is not changed.
            if ((pcnVersion == 0x00040008))
                tryWithoutGuid = false;

            // Same rule as for device records: the extra string is absent in 0x00040006 and
            // 0x00040007 and when tryWithoutUnknown is true.
            if ( (pcnVersion != 0x00040006) &&
                 (pcnVersion != 0x00040007) &&
                 (tryWithoutUnknown == false)
               )
                if (!LoadBytes_String(inBuf, ref idx, ref _strUnknown))
                    return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strDescr))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strPassword))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strSettings))
                return false;

            // _strSettings is never null here, because a successful string read stores either ""
            // or decoded text. The record fails when SplitEx gives fewer than two pieces on "\r\n"
            // and exactly five on "-".
            if ((_strSettings.SplitEx("\r\n").Length < 2) && (_strSettings.SplitEx("-").Length == 5))//фильтруем лишние данные двойного акка
                return false;

            // The GUID string is present unless the version is 0x00040006 or tryWithoutGuid is
            // true. Example: 0x00040007 with the flag false reads it.
            if ((pcnVersion != 0x00040006) &&
                (tryWithoutGuid == false)
               )
                if (!LoadBytes_String(inBuf, ref idx, ref _strGUID))
                    return false;

            if (!LoadBytes_Data(inBuf, ref idx, ref _pData))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nState))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nStateMask))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDynamicState))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nMessageID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nKey))
                return false;

            if (!LoadBytes_Time(inBuf, ref idx, ref _CaptureDateTime))
                return false;

            // The trailing Int32 exists only from 0x00040009.
            if (pcnVersion >= 0x00040009)
            {
                if (!LoadBytes_Int32(inBuf, ref idx, ref _nOriginServerId_ObjectData))
                    return false;
            }

            return true;
        }

    }
}
