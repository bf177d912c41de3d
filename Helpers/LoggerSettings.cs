/*
 * Reads the LoggerSettings configuration section once, in a static initializer, and exposes it
 * through Settings, which is null if the section is absent. Archivo is required and gives the log
 * file path Logger uses.
 */
using System.Configuration;

namespace Helpers
{
    public class LoggerSettings : ConfigurationSection
    {
        private static LoggerSettings settings = ConfigurationManager.GetSection("LoggerSettings") as LoggerSettings;

        public static LoggerSettings Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// The validator accepts values from 1 to 100, and the default is 20.
        /// </summary>
        [ConfigurationProperty("frontPagePostCount",
            DefaultValue = 20, IsRequired = false)]
        [IntegerValidator(MinValue = 1,
            MaxValue = 100)]

        public int FrontPagePostCount
        {
            get { return (int)this["frontPagePostCount"]; }
            set { this["frontPagePostCount"] = value; }
        }

        [ConfigurationProperty("Archivo",
         DefaultValue = "", IsRequired = true)]
        public string Archivo
        {
            get { return this["Archivo"].ToString(); }
            set { this["Archivo"] = value; }
        }

        public LoggerSettings() { }

    }
}
