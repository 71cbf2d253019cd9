/*
 * Decodes one object record from a flat byte buffer into its fields, reading values in a fixed
 * order through the MS_Base readers. All readers share the caller's idx cursor and move it past
 * what they consume. LoadBytes reads the full record, and some of its blocks are present only for
 * certain format versions and sources. LoadBytesEx reads a short four-field update into fields
 * that LoadBytes also fills. Both stop at the first failed read and return false, leaving idx
 * after the bytes already consumed.
 */
using System;

namespace SharpLib
{
    public class MD_ObjectData : MS_Base
    {
        public int _nID;
        int _nNumber;
        public int _nGroup;
        public int _nDeviceNumber;
        int _nExternalNumber;
        int _nServerId;
        int _nTrackLength;
        int _nImageType;
        int _nObjectType;
        int _nDeviceType;
        int _nFlags;
        public string _strName;
        string _strDescr;
        public string _strSettings;
        /// <summary>
        /// Raw blob read by LoadBytes_Data: an empty array when its length prefix is zero,
        /// otherwise at most 4096 bytes.
        /// </summary>
        byte[] _pData;
        string _strObjectInfo;
        string _strOwnerInfo;
        string _strPhoneInfo;
        string _strIMEI;
        string _strPhone;
        string _strRouteInfo;
        string _strRouteState;
        int _nMapRegion;
        int _nMapRegionFlags;
        int _nScheduleInterval;

        public int _nState;
        int _nStateMask;
        public int _nDynamicState;
        /// <summary>
        /// First position block; LoadBytes reads it in declaration order from lat through
        /// _nUnknown2.
        /// </summary>
        double _coordLat;
        double _coordLong;
        DateTime _CaptureDateTime;
        double _dSpeed;
        double _dCourse;
        int _nActiveSatCount;
        int _nUnknown1;
        int _nUnknown2;

        /// <summary>
        /// Second position block, read right after the first with the same layout of lat, long,
        /// time, speed, course and satellite count, followed by two or four Int32s depending on the
        /// version.
        /// </summary>
        double _coordLatInvalid;
        double _coordLongInvalid;
        DateTime _CaptureDateTimeInvalid;
        double _dSpeedInvalid;
        double _dCourseInvalid;
        int _nActiveSatCountInvalid;
        int _nUnknown1Invalid;
        int _nUnknown2Invalid;
        int _nUnknown3Invalid;
        int _nUnknown4Invalid;

        public MD_ObjectData()
        {


        }

        //isBeforeVerDecrease = true - для загрузки из бинарных файлов пользователя
        //isBeforeVerDecrease = false - для получения от сервера
        public bool LoadBytes(byte[] inBuf, ref int idx, UInt32 pcnVersion, bool isBeforeVerDecrease)
        {
            // The read order below is the wire layout, so moving, adding or dropping one read
            // shifts every later field. On false, fields read so far keep their new values, and
            // later fields and skipped blocks keep whatever they held before.
            if (!LoadBytes_Int32(inBuf, ref idx, ref _nID))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nGroup))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDeviceNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nExternalNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nServerId))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nTrackLength))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nImageType))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nObjectType))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDeviceType))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nFlags))
                return false;

            // Each string is an Int32 length plus that many bytes, and lengths above 4096 fail the
            // whole record.
            if (!LoadBytes_String(inBuf, ref idx, ref _strName))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strDescr))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strSettings))
                return false;

            if (!LoadBytes_Data(inBuf, ref idx, ref _pData))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strObjectInfo))
                return false;

            if (!LoadBytes_String(inBuf, ref idx, ref _strOwnerInfo))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nMapRegion))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nMapRegionFlags))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nScheduleInterval))
                return false;

            // The phone block needs a higher version when the record comes from a user file. With
            // isBeforeVerDecrease true it appears from 0x00020001, and with false from 0x00020000.
            // Example: version 0x00020000 and the flag true skips all three strings, and the flag
            // false reads them.
            if ( (isBeforeVerDecrease  && (pcnVersion >= 0x00020001)) ||
                (!isBeforeVerDecrease && (pcnVersion >= 0x00020000))
               )
            {
                if (!LoadBytes_String(inBuf, ref idx, ref _strPhoneInfo))
                    return false;

                if (!LoadBytes_String(inBuf, ref idx, ref _strIMEI))
                    return false;

                if (!LoadBytes_String(inBuf, ref idx, ref _strPhone))
                    return false;
            }

            // The route block follows the same split with a higher file threshold. Example:
            // version 0x00020001 from a file (flag true) reads the phone block but skips the route
            // block, while the same version from the server reads both.
            if ( (isBeforeVerDecrease  && (pcnVersion >= 0x00020002)) || 
                (!isBeforeVerDecrease && (pcnVersion >= 0x00020000))
               )
            {
                if (!LoadBytes_String(inBuf, ref idx, ref _strRouteInfo))
                    return false;

                if (!LoadBytes_String(inBuf, ref idx, ref _strRouteState))
                    return false;
            }

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nState))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nStateMask))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDynamicState))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _coordLat))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _coordLong))
                return false;

            // Consumes an 8-byte slot; an invalid date there becomes a default DateTime without
            // failing the record.
            if (!LoadBytes_Time(inBuf, ref idx, ref _CaptureDateTime))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _dSpeed))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _dCourse))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nActiveSatCount))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nUnknown1))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nUnknown2))
                return false;

            // Read unconditionally in every version, straight after the first block's last Int32.
            if (!LoadBytes_Double(inBuf, ref idx, ref _coordLatInvalid))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _coordLongInvalid))
                return false;

            if (!LoadBytes_Time(inBuf, ref idx, ref _CaptureDateTimeInvalid))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _dSpeedInvalid))
                return false;

            if (!LoadBytes_Double(inBuf, ref idx, ref _dCourseInvalid))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nActiveSatCountInvalid))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nUnknown1Invalid))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nUnknown2Invalid))
                return false;

            // Unlike the two string blocks, this gate ignores isBeforeVerDecrease. Example:
            // 0x00020000 ends the record after _nUnknown2Invalid, and 0x00020001 adds 8 more
            // bytes.
            if (pcnVersion >= 0x00020001)
            {
                if (!LoadBytes_Int32(inBuf, ref idx, ref _nUnknown3Invalid))
                    return false;

                if (!LoadBytes_Int32(inBuf, ref idx, ref _nUnknown4Invalid))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads exactly 16 bytes as four Int32s into number, device number, state and dynamic
        /// state, and leaves ID, group and position untouched.
        /// </summary>
        public bool LoadBytesEx(byte[] inBuf, ref int idx)
        {
            if (!LoadBytes_Int32(inBuf, ref idx, ref _nNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDeviceNumber))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nState))
                return false;

            if (!LoadBytes_Int32(inBuf, ref idx, ref _nDynamicState))
                return false;

            return true;
        }

    }
}
