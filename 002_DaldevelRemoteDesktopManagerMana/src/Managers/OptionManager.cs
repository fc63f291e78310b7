using System;
using System.IO;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class OptionManager
    {
        /// <summary>
        /// Read from Options.xml beside the program if it is there, else the defaults.
        /// </summary>
        public static ApplicationOptions Options { get; set; } = Load(Path.Combine(AppContext.BaseDirectory, "Options.xml"));

        private static ApplicationOptions Load(string fileName)
        {
            using var stream = File.Exists(fileName) ? File.OpenRead(fileName) : null;
            return stream == null ? new ApplicationOptions() : (ApplicationOptions)new XmlSerializer(typeof(ApplicationOptions)).Deserialize(stream);
        }
    }
}
