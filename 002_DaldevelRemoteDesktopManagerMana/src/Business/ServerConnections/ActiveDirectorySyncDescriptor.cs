/*
 * Turns the computer objects under a domain into RDP entries, using one LDAP search sent to the
 * entry's host with the entry's credentials. Each computer's distinguished name becomes its item
 * ID, which SyncTypeDescriptor.Sync matches on later runs.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;

namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    /// <summary>
    /// The computers of the entry's domain, read over LDAP from the entry's host, as RDP entries.
    /// </summary>
    public class ActiveDirectorySyncDescriptor : SyncTypeDescriptor
    {
        public override SyncConnectionType ConnectionType => SyncConnectionType.ActiveDirectory;

        protected override IEnumerable<Connection> Fetch(Connection connection)
        {
            // Basic bind with the sync entry's own user name and password.
            using var ldap = new LdapConnection(new LdapDirectoryIdentifier(connection.Host), new NetworkCredential(connection.UserName, connection.Password), AuthType.Basic);
            ldap.SessionOptions.ProtocolVersion = 3;
            // A dotted domain becomes its LDAP base, e.g. "corp.example.com" gives
            // "DC=corp,DC=example,DC=com".
            var domain = string.Join(",", connection.Sync.Domain.Split('.').Select(part => "DC=" + part));
            // Searches the whole subtree below the domain root and asks only for the two
            // attributes read below.
            var response = (SearchResponse)ldap.SendRequest(new SearchRequest(domain, "(objectClass=computer)", SearchScope.Subtree, "cn", "dNSHostName"));

            return response.Entries.Cast<SearchResultEntry>().Select(computer => new Connection
            {
                ConnectionType = Business.ConnectionType.RDP,
                SourceItemID = computer.DistinguishedName,
                Name = (string)computer.Attributes["cn"][0],
                Host = (string)computer.Attributes["dNSHostName"]?[0],
            }).ToArray();
        }
    }
}
