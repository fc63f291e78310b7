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
            if (!File.Exists(fileName))
            {
                return new ApplicationOptions();
            }

            using var stream = File.OpenRead(fileName);
            return (ApplicationOptions)new XmlSerializer(typeof(ApplicationOptions)).Deserialize(stream);
        }
    }
}
