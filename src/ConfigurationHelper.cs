using System.Configuration;

namespace VALNEVIK.Huxley.Utilities.Context
{
    public class ConfigurationHelper
    {
        public static readonly ConfigurationHelper Instance = new ConfigurationHelper();

        /// <summary>
        /// The app setting read as a bool; a missing or unparsable value gives the default.
        /// </summary>
        public bool GetAppSetting(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : defaultValue;
        }
    }
}
