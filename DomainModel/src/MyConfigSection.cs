/*
 * Keeps the proxy, serial number and advert for each user between runs through .NET's
 * ApplicationSettingsBase. Each property reads and writes the base indexer under its own name, and
 * changes reach disk only on Save.
 */
using System;
using System.Configuration;

namespace DomainModel
{
    /// <summary>
    /// Настройки программы, которые хранятся для пользователя между запусками
    /// </summary>
    public class MyConfigSection : ApplicationSettingsBase
    {
        /// <summary>
        /// The indexer key must equal the property name, because the base class finds each setting
        /// by the attributed property's name.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("<Proxy />")]
        public Proxy ProxySettings
        {
            get { return (Proxy)this["ProxySettings"]; }
            set { this["ProxySettings"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid SerialNumber
        {
            get { return (Guid)this["SerialNumber"]; }
            set { this["SerialNumber"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("<Advert />")]
        public Advert Advertisment
        {
            get { return (Advert)this["Advertisment"]; }
            set { this["Advertisment"] = value; }
        }
    }
}
