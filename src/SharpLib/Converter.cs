/*
 * Turns ShlFlagInfo data and related values into WPF Visibility and opacity values for bindings.
 * ShlTypVisibleConverter and ShlTypVisibleConverterFire read the binding parameter as a boxed enum
 * that names one attribute or one fire policy, then test the entry's DeviceTyp, ShlTyp and
 * ShlTypDetailed against a fixed rule for that choice. SensorTypRieltaVisibleConverter does the
 * same with string parameters and a detailed type stored as text in ShlFlagInfoRielta. The two
 * opacity converters map a flag, or a match between policies, to 1 or 0.3 and can map back. Every
 * visibility converter falls back to Collapsed, and only the opacity converters implement
 * ConvertBack.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Decides, one MirevelShlAttrib at a time, whether a control is shown for a ShlFlagInfo entry.
    /// Each branch below is a fixed rule, and a branch that does not return falls through to
    /// Collapsed at the end.
    /// </summary>
    public class ShlTypVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is null or not a ShlFlagInfo skips every check and yields Collapsed, so
            // in that case the parameter is never unboxed.
            ShlFlagInfo info = value as ShlFlagInfo;
            if (info != null)
            {
                // The parameter must be a boxed MirevelShlAttrib. Any other type makes this
                // unboxing cast throw.
                MirevelShlAttrib visibleType = (MirevelShlAttrib)parameter;

                // Alarm is shown for Default or Tech entries on any device except the five listed,
                // unless the detailed type is Kts, WaterLeaks or GasLeaks. Example: a Tech entry
                // whose detailed type is Kts stays collapsed on every device.
                if (visibleType == MirevelShlAttrib.Alarm)
                {
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_02 &&
                        info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_03 &&
                        info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_04 &&
                        info.DeviceTyp != MirevelDeviceTyp.STEMAX_RX410 &&
                        info.DeviceTyp != MirevelDeviceTyp.Mirag_GE_iX_01 &&
                        (info.ShlTyp == MirevelShlTyp.Default || info.ShlTyp == MirevelShlTyp.Tech) &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.Kts &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                    {
                        return Visibility.Visible;
                    }
                }
                else if (visibleType == MirevelShlAttrib.Pause)
                {
                    // Pause excludes only Mirag_GE_iX_01 among devices, but unlike Alarm it
                    // requires ShlTyp Default, so Tech entries are collapsed.
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_GE_iX_01 &&
                        info.ShlTyp == MirevelShlTyp.Default &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.Kts &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                    {
                        return Visibility.Visible;
                    }
                }
                else if (visibleType == MirevelShlAttrib.Auto)
                {
                    // Auto has two paths. Default entries outside Kts, WaterLeaks and GasLeaks are
                    // shown on any device, while FirePcn entries on three devices take their
                    // visibility from the entry itself.
                    if (info.ShlTyp == MirevelShlTyp.Default)
                    {
                        if (info.ShlTypDetailed != MirevelShlTypDetailed.Kts &&
                            info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                            info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                        {
                            return Visibility.Visible;
                        }
                    }
                    else if (info.ShlTyp == MirevelShlTyp.FirePcn && 
                        (info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_03 ||
                         info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_04 ||
                         info.DeviceTyp == MirevelDeviceTyp.STEMAX_RX410))
                    {
                        // The value is returned as is, so the binding receives whatever
                        // PcnFireInvertAutoVisible holds rather than a value computed here.
                        return info.PcnFireInvertAutoVisible;
                    }
                }
                else if ( visibleType == MirevelShlAttrib.Always)
                {
                    // Always uses the same Default and not Kts, WaterLeaks or GasLeaks test as the
                    // Default path of Auto, with no device restriction.
                    if (info.ShlTyp == MirevelShlTyp.Default &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.Kts &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                    {
                        return Visibility.Visible;
                    }
                }
                else if (visibleType == MirevelShlAttrib.Invert)
                {
                    // Invert splits by device. On the five listed devices the ShlTyp decides,
                    // while on every other device only Tech entries are shown.
                    if (info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_02 || 
                        info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_03 || 
                        info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_04 || 
                        info.DeviceTyp == MirevelDeviceTyp.STEMAX_RX410 ||
                        info.DeviceTyp == MirevelDeviceTyp.Mirag_GE_iX_01)
                    {
                        // This runs before the ShlTyp tests, so on STEMAX_RX410 the entries with
                        // Idx 4 or 5 are collapsed even when they are Default or Tech. On the
                        // other four devices Idx has no effect.
                        if (info.Idx == 4 || info.Idx == 5)
                        {
                            if (info.DeviceTyp == MirevelDeviceTyp.STEMAX_RX410)
                            {
                                return Visibility.Collapsed;
                            }
                        }
                        if (info.ShlTyp == MirevelShlTyp.Default)
                        {
                            return Visibility.Visible;
                        }
                        else if (info.ShlTyp == MirevelShlTyp.FirePcn)
                        {
                            // Mirag_T4_02 and Mirag_GE_iX_01 fail this test, so their FirePcn
                            // entries end Collapsed.
                            if (info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_03 ||
                                info.DeviceTyp == MirevelDeviceTyp.Mirag_T4_04 ||
                                info.DeviceTyp == MirevelDeviceTyp.STEMAX_RX410)
                            {
                                return info.PcnFireInvertAutoVisible;
                            }
                        }
                        else if (info.ShlTyp == MirevelShlTyp.Tech && info.DeviceTyp == MirevelDeviceTyp.STEMAX_RX410)
                        {
                            return Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Example: a Tech entry on Mirag_A4_02 is shown for Invert. The same entry
                        // on Mirag_T4_02 is collapsed, because the branch above accepts Tech only
                        // on STEMAX_RX410.
                        if (info.ShlTyp == MirevelShlTyp.Tech)
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                else if (visibleType == MirevelShlAttrib.Quiet)
                {
                    // Quiet excludes four devices but, unlike Alarm, keeps STEMAX_RX410. It also
                    // does not exclude Kts, so a Default Kts entry is shown.
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_02 &&
                        info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_03 &&
                        info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_04 &&
                        info.DeviceTyp != MirevelDeviceTyp.Mirag_GE_iX_01 &&
                        info.ShlTyp == MirevelShlTyp.Default &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                    {
                        return Visibility.Visible;
                    }
                }
                else if (visibleType == MirevelShlAttrib.Night)
                {
                    // Night works as an allow-list: only the four named devices qualify, combined
                    // with the usual Default and not Kts, WaterLeaks or GasLeaks test.
                    if ((info.DeviceTyp == MirevelDeviceTyp.Mirag_A4_02 ||
                        info.DeviceTyp == MirevelDeviceTyp.Mirag_AXR_01 || 
                        info.DeviceTyp == MirevelDeviceTyp.Mirag_AX4_01 ||
                        info.DeviceTyp == MirevelDeviceTyp.STEMAX_RX410) &&
                        info.ShlTyp == MirevelShlTyp.Default &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.Kts &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                    {
                        return Visibility.Visible;
                    }
                }
                else if (visibleType == MirevelShlAttrib.Sched)
                {
                    // Sched also requires the entry's own ScheduleVisible to be Visible. Hidden or
                    // Collapsed there collapses this control too.
                    if (info.ShlTyp == MirevelShlTyp.Default &&
                        info.ScheduleVisible == Visibility.Visible &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.Kts &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.WaterLeaks &&
                        info.ShlTypDetailed != MirevelShlTypDetailed.GasLeaks)
                    {
                        return Visibility.Visible;
                    }
                }
            }
            // Reached for a missing or wrong-typed value, for an attribute with no branch above,
            // or for any branch whose test failed.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a one-way converter: a binding that pushes a value back lands here and
            // throws.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Carries the inputs for SensorTypRieltaVisibleConverter. The constructor fills every
    /// property.
    /// </summary>
    public class ShlFlagInfoRielta
    {
        public string StrTypDetailed { get; set; }
        public Boolean IsKtsAttrVisible { get; set; }
        public Boolean IsMinipigVisible { get; set; }
        public MirevelDeviceTyp DevTyp { get; set; }
        public MirevelProto RadioProto { get; set; }
        public UInt16 LiviTyp { get; set; }

        /// <summary>
        /// The argument order differs from the property order: the fifth argument fills LiviTyp and
        /// the last fills IsMinipigVisible.
        /// </summary>
        public ShlFlagInfoRielta(string strTypDetailed, Boolean isKtsAttrVisible, MirevelDeviceTyp typ, MirevelProto proto, UInt16 lTyp, Boolean isMinipigVisible)
        {
            StrTypDetailed = strTypDetailed;
            IsKtsAttrVisible = isKtsAttrVisible;
            DevTyp = typ;
            RadioProto = proto;
            LiviTyp = lTyp;
            IsMinipigVisible = isMinipigVisible;
        }
    }
    /// <summary>
    /// Chooses visibility by comparing StrTypDetailed with Attributes.ToText of a
    /// MirevelShlTypDetailed value. The stored string must therefore equal that text exactly for
    /// any branch to match.
    /// </summary>
    public class SensorTypRieltaVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ShlFlagInfoRielta info = value as ShlFlagInfoRielta;
            if (info == null)
                return Visibility.Collapsed;
            // These three detailed types are collapsed for every parameter, before the parameter
            // is even read.
            if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.NoParameters))
                return Visibility.Collapsed;
            if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.RtrWithAkb))
                return Visibility.Collapsed;
            if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.TempSensor))
                return Visibility.Collapsed;

            // A parameter that is not a string becomes null. It then matches no branch and gives
            // Collapsed.
            string rielta = parameter as string;
            
            if (rielta == "0")
            {
                if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Guard))
                    return Visibility.Visible;
            }
            else if (rielta == "1")
            {
                if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Fire))
                    return Visibility.Visible;
            }
            else if (rielta == "3")
            {
                // "3" accepts Kts or Guard, a wider set than "0", which accepts Guard alone.
                if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Kts) ||
                    info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Guard))
                    return Visibility.Visible;
            }
            else if (rielta == "4")
            {
                // "4" shows Kts entries only when IsKtsAttrVisible is true. "5" and "6" repeat
                // this test but also reject the Stemax_TR_Pyronix and Stemax_TR_Astra devices.
                if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Kts) && info.IsKtsAttrVisible == true)
                    return Visibility.Visible;
            }
            else if (rielta == "5")
            {
                // Example: a Kts entry with IsKtsAttrVisible true on Stemax_TR_Astra is visible
                // for "4" but collapsed for "5" and "6".
                if (info.DevTyp != MirevelDeviceTyp.Stemax_TR_Pyronix && info.DevTyp != MirevelDeviceTyp.Stemax_TR_Astra)
                {
                    if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Kts) &&
                        info.IsKtsAttrVisible == true)
                        return Visibility.Visible;
                }
            }
            else if (rielta == "6")
            {
                if (info.DevTyp != MirevelDeviceTyp.Stemax_TR_Pyronix && info.DevTyp != MirevelDeviceTyp.Stemax_TR_Astra)
                {
                    if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Kts) &&
                        info.IsKtsAttrVisible == true)
                        return Visibility.Visible;
                }
            }
            else if (rielta == "7")
            {
                // "7" requires both the RadioRfid detailed type and the Livi radio protocol.
                if (info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.RadioRfid) && info.RadioProto == MirevelProto.Livi)
                {
                    return Visibility.Visible;
                }
            }
            else if (rielta == "8" || rielta == "9")
            {
                // Parameters "8" and "9" take this empty branch and always end Collapsed.
                ;
            }
            else if (rielta == "10")
            {
                // "10" shows Guard entries on STEMAX_RX410 only.
                if (info.DevTyp == MirevelDeviceTyp.STEMAX_RX410 && info.StrTypDetailed == Attributes.ToText(MirevelShlTypDetailed.Guard))
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// For fire entries, the four listed policies share one test: ShlTyp must be Fire, and the
    /// device must not be Mirag_T4_02, Mirag_T4_03, Mirag_T4_04 or Mirag_A4_04. Any other policy
    /// value is collapsed.
    /// </summary>
    public class ShlTypVisibleConverterFire : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // As in ShlTypVisibleConverter, a null or non-ShlFlagInfo value returns Collapsed
            // without touching the parameter.
            ShlFlagInfo info = value as ShlFlagInfo;

            if (info != null)
            {
                // The parameter must be a boxed MirevelShlPolicy, or this unboxing cast throws.
                MirevelShlPolicy visibleType = (MirevelShlPolicy)parameter;

                if (visibleType == MirevelShlPolicy.Normal)
                {
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_02 && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_03
                        && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_04 && info.DeviceTyp != MirevelDeviceTyp.Mirag_A4_04 && info.ShlTyp == MirevelShlTyp.Fire)
                        return Visibility.Visible;
                }
                else if (visibleType == MirevelShlPolicy.OneSmoke)
                {
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_02 && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_03
                        && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_04 && info.DeviceTyp != MirevelDeviceTyp.Mirag_A4_04 && info.ShlTyp == MirevelShlTyp.Fire)
                        return Visibility.Visible;
                }
                else if (visibleType == MirevelShlPolicy.TwoHot)
                {
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_02 && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_03
                        && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_04 && info.DeviceTyp != MirevelDeviceTyp.Mirag_A4_04 && info.ShlTyp == MirevelShlTyp.Fire)
                        return Visibility.Visible;
                }
                else if (visibleType == MirevelShlPolicy.One)
                {
                    if (info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_02 && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_03
                        && info.DeviceTyp != MirevelDeviceTyp.Mirag_T4_04 && info.DeviceTyp != MirevelDeviceTyp.Mirag_A4_04 && info.ShlTyp == MirevelShlTyp.Fire) 
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows a control at full opacity when the bound flag is true and dims it to 0.3 when it is
    /// false.
    /// </summary>
    public class ShlGuardToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool. Null or any other type throws at this unboxing cast.
            Boolean state = (Boolean)value;
            // The cast on 1 makes both branches return a boxed double rather than one returning an
            // int.
            if (state == true)
                return (Double)1;
            else
                return 0.3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an exact 0.3 maps back to false. Any other double, such as 0.5 or 0, maps to
            // true, and a non-null value that is not a double throws at the cast.
            if (value == null)
                return false;

            if ((Double)value == 0.3)
                return false;
            
            return true;
        }
    }
    /// <summary>
    /// Sets opacity for a group of policy controls from the current MirevelShlPolicy, where each
    /// control passes its own policy as the parameter.
    /// </summary>
    public class ShlFireToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Shows full opacity only for the policy button whose parameter equals the current policy.
        /// Both arguments must be boxed MirevelShlPolicy values.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MirevelShlPolicy state = (MirevelShlPolicy)value;
            MirevelShlPolicy param = (MirevelShlPolicy)parameter;

            if (state == param)
                return (Double)1;
            else
                return 0.3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Full opacity maps back to this control's policy. Any other opacity yields
            // MirevelShlPolicy.One rather than leaving the policy unchanged.
            Double val = (Double)value;
            MirevelShlPolicy param = (MirevelShlPolicy)parameter;

            if (val == 1)
                return param;
            else
                return MirevelShlPolicy.One;
        }
    }

}
