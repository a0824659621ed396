using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace Resto.Front.Api.ZenvoRia.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("https://partner.tlintegration.com/api/loyalty")]
        public string server
        {
            get { return (string)this["server"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<API_KEY>")]
        public string api_key
        {
            get { return (string)this["api_key"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<DEDICATED_USER_PIN>")]
        public string user_pin
        {
            get { return (string)this["user_pin"]; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string campaignId
        {
            get { return (string)this["campaignId"]; }
            set { this["campaignId"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int propertyId
        {
            get { return (int)this["propertyId"]; }
            set { this["propertyId"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("")]
        public string kind
        {
            get { return (string)this["kind"]; }
            set { this["kind"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CandDiscount
        {
            get { return (bool)this["CandDiscount"]; }
            set { this["CandDiscount"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CanAccrue
        {
            get { return (bool)this["CanAccrue"]; }
            set { this["CanAccrue"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool CanRedeem
        {
            get { return (bool)this["CanRedeem"]; }
            set { this["CanRedeem"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("False")]
        public bool HasActiveCampaign
        {
            get { return (bool)this["HasActiveCampaign"]; }
            set { this["HasActiveCampaign"] = value; }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("MOP")]
        public string discount_type
        {
            get { return (string)this["discount_type"]; }
            set { this["discount_type"] = value; }
        }
    }
}
