/*
 * Keeps six choices of the main window between runs through ApplicationSettingsBase. Each property
 * reads and writes this[name] under its own name, and gives the DefaultSettingValue until a value
 * is stored. Values persist only once Save is called on Default.
 */
using System.Configuration;

namespace Nexo_Importer.Properties
{
    /// <summary>
    /// Ustawienia okna głównego zapamiętywane między uruchomieniami (zakres użytkownika).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this one shared instance as thread-safe and returns that same object,
        /// so the cast back to Settings holds.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("0")]
        public int UI_RodzajIdx
        {
            // The key must equal the property name, because ApplicationSettingsBase registers each
            // setting under that name. A different key throws SettingsPropertyNotFoundException.
            // The default "0" arrives already converted to int.
            get { return (int)this["UI_RodzajIdx"]; }
            set { this["UI_RodzajIdx"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int UI_RozpoznawanieIdx
        {
            get { return (int)this["UI_RozpoznawanieIdx"]; }
            set { this["UI_RozpoznawanieIdx"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int UI_StatusKsiegowy
        {
            get { return (int)this["UI_StatusKsiegowy"]; }
            set { this["UI_StatusKsiegowy"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int UI_RodzajZakupuIdx
        {
            get { return (int)this["UI_RodzajZakupuIdx"]; }
            set { this["UI_RodzajZakupuIdx"] = value; }
        }

        /// <summary>
        /// This is the only flag that defaults to on. UI_ZezwalajBrakPodmiotu below starts as
        /// False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UI_KontrolaDuplikacji
        {
            get { return (bool)this["UI_KontrolaDuplikacji"]; }
            set { this["UI_KontrolaDuplikacji"] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UI_ZezwalajBrakPodmiotu
        {
            get { return (bool)this["UI_ZezwalajBrakPodmiotu"]; }
            set { this["UI_ZezwalajBrakPodmiotu"] = value; }
        }
    }
}
