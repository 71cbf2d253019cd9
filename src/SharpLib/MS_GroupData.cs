/*
 * Decodes one group record from a byte buffer through the MS_Base readers. The fixed order is two
 * Int32s, three length-prefixed strings, four Int32s and, from format version 0x00040009, one more
 * Int32. The first failed read returns false, with idx left after the bytes already consumed.
 */
using System;

namespace SharpLib
{
    public class MS_GroupData : MS_Base
    {
        public int _nID;
        int _nType;
        public string _strName;
        string _strDescr;
        string _strSettings;
        int _nAutoProcess;
        int _nServerID;
        int _nNumber;
        int _nExternalNumber;
        //вторая версия
        //+поле int m_nServerID

        public MS_GroupData()
        {


        }

        public bool LoadBytes(byte[] inBuf, ref int idx, UInt32 pcnVersion)
        {
            if (!LoadBytes_Int32(inBuf, ref idx, ref _nID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nType))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strName))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strDescr))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strSettings))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nAutoProcess))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nServerID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nExternalNumber))
                return false;

            // For 0x00040009 and later the record is four bytes longer, and this last Int32 is
            // stored in _nServerID.
            if (pcnVersion >= 0x00040009)
                if (!LoadBytes_Int32(inBuf, ref idx, ref _nServerID))
                    return false;

            return true;
        }
    }
}
