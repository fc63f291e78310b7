/*
 * An entry that round-trips through XML with one shared XmlSerializer; that XML is what the data
 * source stores and what Clone copies through. Legacy children are written inside their parent's
 * XML. FromXml restores their ParentLegacy back-links, which XmlIgnore keeps out of the XML.
 * Sub-connections are linked the other way, by the parent's ID in ParentID. Derived members such
 * as Groups and IsSubConnection are computed from stored fields and are never serialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class Connection
    {
        /// <summary>
        /// Built once for the type and shared by FromXml and ToXml.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Connection));

        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// A group entry holds its own full path; other entries may be in several groups, split by ';'.
        /// </summary>
        public string Group { get; set; }

        [XmlIgnore]
        public string[] Groups => Group.NullToEmpty().Split(';', StringSplitOptions.RemoveEmptyEntries);

        public string Host { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The ID of the sync entry that created this entry.
        /// </summary>
        public string CreationSource { get; set; }

        /// <summary>
        /// The ID of the item in the source of the sync entry.
        /// </summary>
        public string SourceItemID { get; set; }

        public string Status { get; set; }

        public string StatusMessage { get; set; }

        public OfflineAction OfflineAction { get; set; }

        public string RepositoryID { get; set; }

        public Guid CredentialConnectionID { get; set; }

        public SyncSettings Sync { get; set; } = new SyncSettings();

        public VPNSettings VPN { get; set; } = new VPNSettings();

        public ConnectionDocument Document { get; set; } = new ConnectionDocument();

        public Guid ParentID { get; set; }

        [XmlIgnore]
        public bool IsSubConnection => ParentID != Guid.Empty;

        /// <summary>
        /// Serialized inside the parent, so a legacy child has no stored record of its own.
        /// </summary>
        public List<Connection> ChildrenLegacy { get; set; } = new List<Connection>();

        [XmlIgnore]
        public Connection ParentLegacy { get; set; }

        [XmlIgnore]
        public bool IsChildLegacy => ParentLegacy != null;

        public static Connection FromXml(string xml)
        {
            var connection = (Connection)serializer.Deserialize(new StringReader(xml));
            // Only direct children get their back-link; a child's own children keep ParentLegacy
            // null.
            connection.ChildrenLegacy.ForEach(c => c.ParentLegacy = connection);
            return connection;
        }

        public string ToXml()
        {
            var writer = new StringWriter();
            serializer.Serialize(writer, this);
            return writer.ToString();
        }

        public void RemoveChildLegacy(Connection child)
        {
            // Matches by ID, so a separately loaded copy of the child is removed too; the
            // back-link is cleared even when nothing matched.
            ChildrenLegacy.RemoveAll(c => c.ID == child.ID);
            child.ParentLegacy = null;
        }

        public Connection Clone(bool keepID, bool keepChildrenLegacy)
        {
            // A deep copy made by serializing and reading back. XmlIgnore members are not carried
            // over, so the clone has no ParentLegacy, and its children point back to the clone.
            // Children keep their IDs.
            var clone = FromXml(ToXml());

            if (!keepID)
            {
                // Only the clone itself gets a new ID.
                clone.ID = Guid.NewGuid();
            }

            if (!keepChildrenLegacy)
            {
                clone.ChildrenLegacy.Clear();
            }

            return clone;
        }

        public string GetNameExpanded(ConnectionEngine engine)
        {
            // A group entry keeps its full path in Group, so the path is its expanded name.
            if (ConnectionType == ConnectionType.Group)
            {
                return Group;
            }

            // Other entries are prefixed with their first group only: Group "Servers\Web;Old" and
            // Name "db1" give "Servers\Web\db1".
            return Groups.Length == 0 ? Name : Groups[0] + @"\" + Name;
        }
    }
}
