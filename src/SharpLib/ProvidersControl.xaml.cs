/*
 * Defines a routed command for deleting an item and a view model holding one cellular provider's
 * settings. Setting ProvIco looks up the provider with that name in CellProviderTypes.List and
 * copies its icon file into ProvIcoFile. The constructor gives ProvIco and ProvName the same
 * default text, so ProvIsEnabled stays false until ProvName changes. The other properties only
 * store their values.
 */
#region

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SharpLib.BackSide;

#endregion

namespace SharpLib
{
    public static class ProvidersControlCustomCommands
    {
        /// <summary>
        /// Static, so every user of this class gets the same command object.
        /// </summary>
        public static RoutedCommand DoItemDel = new RoutedCommand();
    }

    public class ProviderViewModel : ModuleNotifyBase
    {
        private string _provIco;
        private string _provIcoFile;
        private string _provName;
        private string _provLogin;
        private string _provPass;
        private string _provApn;
        private string _provUssd;
        private string _provUssdSelfNumber;

        /// <summary>
        /// True for any other value of ProvName, including null.
        /// </summary>
        public bool ProvIsEnabled => _provName != "Не указан";

        public string ProvIco
        {
            get { return _provIco; }
            set
            {
                // Equal values return early, so the provider list is not searched again.
                if (_provIco != value)
                {
                    _provIco = value;

                    // The first provider whose Name matches wins. If none matches, ProvIcoFile
                    // keeps its previous value.
                    foreach (var pro in CellProviderTypes.List)
                    {
                        if (value == pro.Name)
                        {
                            ProvIcoFile = pro.IconFile;
                            break;
                        }
                    }
                }
            }
        }

        public string ProvIcoFile
        {
            get { return _provIcoFile; }
            set { _provIcoFile = value; }
        }

        public string ProvName
        {
            get { return _provName; }
            set { _provName = value; }
        }

        public string ProvLogin
        {
            get { return _provLogin; }
            set { _provLogin = value; }
        }

        public string ProvPass
        {
            get { return _provPass; }
            set { _provPass = value; }
        }

        public string ProvApn
        {
            get { return _provApn; }
            set { _provApn = value; }
        }

        public string ProvUssd
        {
            get { return _provUssd; }
            set { _provUssd = value; }
        }
        
        public string ProvUssdSelfNumber
        {
            get { return _provUssdSelfNumber; }
            set { _provUssdSelfNumber = value; }
        }

        public ProviderViewModel()
        {
            // This assignment runs the ProvIco setter, so ProvIcoFile is filled if the provider
            // list has an entry with this name.
            ProvIco = "Не указан";
            ProvName = "Не указан";
        }
    }
}
