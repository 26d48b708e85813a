/*
 * Loads the watcher profile list by reading the XML file named in the application settings. It
 * deserializes the file with XmlSerializer into a list type whose root element is WatcherProfiles.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ValmeRix.FileWatcherService
{
    [Serializable]
    [XmlRoot("WatcherProfiles")]
    public class WatcherProfileCollection : System.Collections.Generic.List<ValmeRix.FileWatcherInterfaces.WatcherProfile>
    {
        public WatcherProfileCollection() : base() { }
    }

    internal static class WatcherProfileDataAccess
    {
        public static WatcherProfileCollection GetAll()
        {
            // A missing file or a read error throws here and reaches the caller.
            var profilesXml = File.ReadAllText(Properties.Settings.Default.ProfilesConfigFilePath);
            var serializer = new XmlSerializer(typeof(WatcherProfileCollection));
            using (var stringReader = new StringReader(profilesXml))
            using (var xmlReader = new XmlTextReader(stringReader))
            {
                // A null resolver keeps the parser from fetching external entities or DTDs.
                xmlReader.XmlResolver = null;
                return (WatcherProfileCollection)serializer.Deserialize(xmlReader);
            }
        }
    }
}
