/*
 * The shared sync algorithm: a subclass only fetches its source's items, and Sync matches them to
 * the vault's entries. Each item either creates a new entry, is taken over by an unsynced entry,
 * updates the entry this sync created, or matches one unchanged. Entries this sync created whose
 * item is gone are handled per the mismatch setting. Nothing is saved here; the whole outcome
 * becomes one SyncConnectionAction added to the result. NewInstance must come before Sync, because
 * it sets the Engine that Sync reads.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    /// <summary>
    /// One kind of sync entry: it fetches its source's items and reports, in one action, how the
    /// entries that the sync entry created differ from them.
    /// </summary>
    public abstract class SyncTypeDescriptor
    {
        public abstract SyncConnectionType ConnectionType { get; }

        public virtual string SubType => string.Empty;

        public virtual bool SupportTemplateGroup => false;

        protected ConnectionEngine Engine { get; private set; }

        public SyncTypeDescriptor NewInstance(ConnectionEngine engine)
        {
            // A shallow copy, so the instance it is called on keeps its own Engine and each copy
            // gets its own.
            var instance = (SyncTypeDescriptor)MemberwiseClone();
            instance.Engine = engine;
            return instance;
        }

        public void Sync(SyncConnectionResult result, Connection connection)
        {
            // Fetched once into an array. A failing fetch throws out of Sync, and the result then
            // gets no action and no completed count.
            var items = Fetch(connection).ToArray();
            // The sync entry's ID is the CreationSource mark on every entry it created.
            var source = connection.ID.ToString();
            // Loads the sync entry's vault, not necessarily the Engine's vault.
            var entries = Engine.DataSource.LoadConnections(connection.RepositoryID);
            // Starts as every entry this sync created; each matched entry is removed, so those
            // left over have no item in the source.
            var gone = entries.Where(c => c.CreationSource == source).ToList();
            var (added, updated, addedItemID) = (new List<Connection>(), new List<Connection>(), new List<Connection>());

            foreach (var item in items)
            {
                // An entry that no sync created is taken over when it has the item's host (a
                // credential: its name).
                var entry = gone.FirstOrDefault(c => c.SourceItemID == item.SourceItemID) ??
                    entries.FirstOrDefault(c => string.IsNullOrEmpty(c.CreationSource) && c.ConnectionType == item.ConnectionType &&
                        (item.ConnectionType == Business.ConnectionType.Credential ? c.Name == item.Name : c.Host == item.Host));
                // A null entry or one taken over from the unsynced entries is simply not in the
                // list, so the removal does nothing.
                gone.Remove(entry);

                // A new item is stamped with this sync, the destination group and the sync entry's
                // vault.
                if (entry == null)
                {
                    (item.CreationSource, item.Group, item.RepositoryID) = (source, connection.Sync.DestinationGroup, connection.RepositoryID);
                    added.Add(item);
                }
                else if (entry.CreationSource != source)
                {
                    (entry.CreationSource, entry.SourceItemID) = (source, item.SourceItemID);
                    // The taken-over entry only gets the sync mark and item ID; its name, host and
                    // credentials change on a later run if they differ.
                    addedItemID.Add(entry);
                }
                else if ((entry.Name, entry.Host, entry.UserName, entry.Password) != (item.Name, item.Host, item.UserName, item.Password))
                {
                    (entry.Name, entry.Host, entry.UserName, entry.Password) = (item.Name, item.Host, item.UserName, item.Password);
                    // Only these four fields are compared, in order, e.g. a changed Host alone
                    // makes the entry updated. An unchanged match lands in no list.
                    updated.Add(entry);
                }
            }

            // A group entry for the destination path is proposed whenever this run adds entries,
            // with no check for an existing one.
            if (added.Count > 0 && !string.IsNullOrEmpty(connection.Sync.DestinationGroup))
            {
                var group = connection.Sync.DestinationGroup;
                // Named after the last path segment, "Servers\AD" giving "AD". It has no
                // CreationSource, so later runs never count it as gone.
                added.Add(new Connection { Name = group.Split('\\').Last(), ConnectionType = Business.ConnectionType.Group, Group = group, RepositoryID = connection.RepositoryID });
            }

            // Leftover entries go to at most one list, chosen by the mismatch action.
            var mismatch = connection.Sync.EntryMismatchAction;
            result.AddAction(new SyncConnectionAction
            {
                Source = connection,
                NewConnections = added.ToArray(),
                UpdatedConnections = updated.ToArray(),
                AddedItemIDConnections = addedItemID.ToArray(),
                DeletedConnections = mismatch == SyncEntryMismatchAction.Delete ? gone.ToArray() : new Connection[0],
                MovedConnections = mismatch == SyncEntryMismatchAction.Move ? gone.ToArray() : new Connection[0],
                ExpiredConnections = mismatch == SyncEntryMismatchAction.Expire ? gone.ToArray() : new Connection[0],
            });
            // One count per finished Sync call, to compare with the result's TaskCount.
            result.CompletedTaskCount++;
        }

        // The source's items as entries, each with its item ID.
        protected abstract IEnumerable<Connection> Fetch(Connection connection);
    }
}
