/*
 * Keeps every entry, user, setting, grant and log line in MariaDB tables, which the constructor
 * creates when missing. Every read and write goes through Query. Query opens a new connection per
 * call unless the calling thread has a batch open, in which case it joins that transaction. Each
 * top-level entry is one row holding its XML. Legacy children live inside their parent's row, so
 * saving a child rewrites its parent. The login user comes from the connection string, and the
 * data source's ID is a hash of that string. BeginBatch and EndBatch must pair on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Managers;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The enterprise data source: entries, users, settings, temporary access grants and the
    /// entries' activity log in a MariaDB database; the login user is the database user.
    /// </summary>
    public class DataSource
    {
        public const string DefaultVaultID = "default";

        public const string GlobalVaultID = "global";

        /// <summary>
        /// Run on each construction; IF NOT EXISTS makes a repeat harmless. TemporaryAccess has no
        /// key, so duplicate grants can exist, and LoadTemporaryAccess collapses them in a set.
        /// </summary>
        private const string Schema = @"
CREATE TABLE IF NOT EXISTS Connections (ID VARCHAR(36) PRIMARY KEY, RepositoryID VARCHAR(255) NOT NULL, Data LONGTEXT);
CREATE TABLE IF NOT EXISTS Users (Name VARCHAR(255) PRIMARY KEY, IsAdministrator BOOL NOT NULL);
CREATE TABLE IF NOT EXISTS DataSourceSettings (EnableSynchronizationByNonAdministrators BOOL);
CREATE TABLE IF NOT EXISTS TemporaryAccess (ConnectionID VARCHAR(36), UserName VARCHAR(255), SecurityRight VARCHAR(50), ExpirationDate DATETIME);
CREATE TABLE IF NOT EXISTS ConnectionLog (ConnectionID VARCHAR(36), DataSourceID VARCHAR(36), RepositoryID VARCHAR(255),
    UserName VARCHAR(255), Message TEXT, LogDate DATETIME DEFAULT CURRENT_TIMESTAMP);";

        private readonly string connectionString;
        /// <summary>
        /// The current thread's open batch transaction, or null when it has none; other threads
        /// never see it.
        /// </summary>
        private readonly ThreadLocal<MySqlTransaction> batch = new ThreadLocal<MySqlTransaction>();

        public DataSource(string connectionString)
        {
            this.connectionString = connectionString;
            UserName = new MySqlConnectionStringBuilder(connectionString).UserID;
            // The 16-byte MD5 digest fills a Guid exactly, so the same connection string always
            // gives the same ID. A string that differs in any character gives another ID.
            ID = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(connectionString)));
            // Runs before Engine exists; an unreachable database makes the constructor throw.
            Execute(Schema);
            Engine = new ConnectionEngine(this, DefaultVaultID);
        }

        public Guid ID { get; }

        public string IDString => ID.ToString();

        public ConnectionEngine Engine { get; }

        public string UserName { get; }

        /// <summary>
        /// For a login user "admin" this is "user:admin".
        /// </summary>
        public string UserVaultID => "user:" + UserName;

        public bool IsOffline => false;

        public bool IsSecuritySupported => true;

        public bool IsHub => false;

        public bool IsHubPersonal => false;

        /// <summary>
        /// True when the login user has a row in Users; each read runs a new query.
        /// </summary>
        public bool IsLogged => User != null;

        /// <summary>
        /// False both when the row says not an administrator and when no row exists.
        /// </summary>
        public bool IsAdministrator => User == true;

        /// <summary>
        /// The query yields no rows for an unknown user, so FirstOrDefault gives null rather than
        /// false.
        /// </summary>
        private bool? User => Query("SELECT IsAdministrator FROM Users WHERE Name = @p0", r => (bool?)r.GetBoolean(0), UserName).FirstOrDefault();

        /// <summary>
        /// With no settings row, FirstOrDefault gives false, and when several rows exist the first
        /// one returned is used.
        /// </summary>
        public DataSourceSettings LoadSettings()
        {
            return new DataSourceSettings
            {
                EnableSynchronizationByNonAdministrators = Query("SELECT EnableSynchronizationByNonAdministrators FROM DataSourceSettings", r => r.GetBoolean(0)).FirstOrDefault(),
            };
        }

        // The vault's entries, with the legacy children kept inside them; the row gives the vault.
        public Connection[] LoadConnections(string repositoryId)
        {
            // Each row is one top-level entry of the vault.
            var connections = Query("SELECT Data FROM Connections WHERE RepositoryID = @p0", r => Connection.FromXml(r.GetString(0)), repositoryId);
            // Direct legacy children are appended after all top-level entries. They are the same
            // objects held inside their parents, so saving an edited child writes the change
            // through its parent.
            var all = connections.Concat(connections.SelectMany(c => c.ChildrenLegacy)).ToArray();
            // The vault comes from the query argument and overrides any vault stored in the XML.
            Array.ForEach(all, c => c.RepositoryID = repositoryId);
            return all;
        }

        public Connection LoadConnection(Guid id)
        {
            // Null when no row exists. A legacy child has no row, so its ID is never found here.
            // The vault is whatever the XML holds.
            return Query("SELECT Data FROM Connections WHERE ID = @p0", r => Connection.FromXml(r.GetString(0)), id.ToString()).FirstOrDefault();
        }

        // A legacy child is saved inside its parent.
        public void SaveConnection(ConnectionEngine engine, Connection connection)
        {
            // A child is written by saving its parent, so the whole tree goes into one row and the
            // child's own vault is ignored.
            if (connection.IsChildLegacy)
            {
                SaveConnection(engine, connection.ParentLegacy);
                return;
            }

            // Fills the vault only when unset. REPLACE overwrites the row with the same ID, so a
            // save acts as both insert and update.
            connection.RepositoryID ??= engine.RepositoryID;
            Execute("REPLACE INTO Connections (ID, RepositoryID, Data) VALUES (@p0, @p1, @p2)", connection.ID.ToString(), connection.RepositoryID, connection.ToXml());
        }

        public void SaveConnections(ConnectionEngine engine, Connection[] connections)
        {
            foreach (var connection in connections)
            {
                // Each entry is a separate write. A parent listed together with its legacy child
                // is written twice.
                SaveConnection(engine, connection);
            }
        }

        /// <summary>
        /// A legacy child has no row of its own, so deleting it by ID leaves it inside its parent.
        /// </summary>
        public void DeleteConnection(Connection connection) => Execute("DELETE FROM Connections WHERE ID = @p0", connection.ID.ToString());

        // The login user's unexpired grants, as "connection ID/right".
        public HashSet<string> LoadTemporaryAccess()
        {
            // Each grant becomes a string such as "<entry ID>/Synchronize". Expiry is checked
            // against the database server's clock.
            return Query("SELECT ConnectionID, SecurityRight FROM TemporaryAccess WHERE UserName = @p0 AND ExpirationDate > NOW()",
                r => r.GetString(0) + "/" + r.GetString(1), UserName).ToHashSet();
        }

        public void Log(LogConnectionInformationInfo info)
        {
            // The user logged is always the data source's login user; LogDate is filled by the
            // column default.
            Execute("INSERT INTO ConnectionLog (ConnectionID, DataSourceID, RepositoryID, UserName, Message) VALUES (@p0, @p1, @p2, @p3, @p4)",
                info.Connection.ID.ToString(), info.DataSourceID, info.RepositoryID, UserName, info.Message);
        }

        // Until EndBatch, what this thread writes is one transaction.
        public void BeginBatch(ConnectionEngine engine)
        {
            // This connection stays open until EndBatch commits; every Query on this thread
            // meanwhile runs inside the transaction.
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            batch.Value = connection.BeginTransaction();
        }

        public void EndBatch(ConnectionEngine engine)
        {
            // The connection is taken before Commit, since a committed transaction no longer
            // reports its connection; the using then closes it.
            using var connection = batch.Value.Connection;
            batch.Value.Commit();
            // Clearing the slot sends later calls on this thread back to one connection per call.
            batch.Value = null;
        }

        /// <summary>
        /// Runs a statement and keeps no rows; the reader loop simply sees none.
        /// </summary>
        private void Execute(string sql, params object[] values) => Query(sql, r => 0, values);

        private T[] Query<T>(string sql, Func<MySqlDataReader, T> read, params object[] values)
        {
            // Outside a batch a private connection is opened and disposed at the end. Inside a
            // batch the variable is null, so the using disposes nothing and the batch connection
            // stays open.
            using var connection = batch.Value == null ? new MySqlConnection(connectionString) : null;
            connection?.Open();
            // The transaction argument is null outside a batch.
            using var command = new MySqlCommand(sql, connection ?? batch.Value.Connection, batch.Value);
            for (var index = 0; index < values.Length; index++)
            {
                // Values bind in order to @p0, @p1 and so on, so the SQL must use exactly those
                // names.
                command.Parameters.AddWithValue("@p" + index, values[index]);
            }

            // One reader also runs a multi-statement text such as Schema.
            using var reader = command.ExecuteReader();
            var rows = new List<T>();
            while (reader.Read())
            {
                rows.Add(read(reader));
            }

            return rows.ToArray();
        }
    }
}
