/*
 * Exercises the sync manager on a wiped database: applying a prepared result list by list,
 * refusing incomplete or foreign results, the checks before a run, overlapping background runs,
 * the default-action option and descriptor lookup. SyncEntry saves an automatic sync entry for the
 * test directory with Old as mismatch group, and Entry saves an RDP entry marked as made by a
 * sync.
 */
using System;
using System.Linq;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.ServerConnections;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;
using static DataSourceFixture;

public class SyncTypeManagerTests
{
    private static Connection SyncEntry(ConnectionEngine engine)
    {
        return Save(engine, new Connection { ConnectionType = ConnectionType.Sync, Host = "localhost", UserName = "cn=sync,dc=example,dc=test", Password = "secret", Sync = { AutomaticSync = true, EntryMismatchDestinationGroup = "Old", Domain = "example.test" } });
    }

    private static Connection Entry(ConnectionEngine engine, string name, string group = null)
    {
        return Save(engine, new Connection { Name = name, ConnectionType = ConnectionType.RDP, Group = group, CreationSource = "sync" });
    }

    [Fact]
    public void ProcessResultAppliesEachList()
    {
        var engine = Open(administrator: true);
        var group = Save(engine, new Connection { ConnectionType = ConnectionType.Group, Group = "Found" });
        // moved starts in two groups, A;B, so the Old prefix can be checked on each.
        var (updated, linked, deleted, moved, expired) = (Entry(engine, "updated"), Entry(engine, "linked"), Entry(engine, "deleted"), Entry(engine, "moved", "A;B"), Entry(engine, "expired"));
        var subConnection = Save(engine, new Connection { ParentID = deleted.ID });
        // duplicateGroup repeats the existing group Found, so it must be skipped rather than
        // added.
        var (added, duplicateGroup) = (new Connection { Group = "Found" }, new Connection { ConnectionType = ConnectionType.Group, Group = "Found" });
        updated.Host = "new.example.test";
        linked.SourceItemID = "item";
        // Carries this engine's data source and repository IDs and one completed task; the next
        // test shows a result without a completed task or from another repository is refused.
        var result = new SyncConnectionResult(1, engine.DataSource.IDString, engine.RepositoryID) { CompletedTaskCount = 1 };
        result.AddAction(new SyncConnectionAction
        {
            Source = SyncEntry(engine),
            NewConnections = new[] { added, duplicateGroup },
            UpdatedConnections = new[] { updated },
            AddedItemIDConnections = new[] { linked },
            DeletedConnections = new[] { deleted },
            MovedConnections = new[] { moved },
            ExpiredConnections = new[] { expired },
        });

        var log = SyncTypeManager.ProcessResult(engine, result);

        var entries = engine.Connections.ToDictionary(c => c.ID);
        Assert.Equal(6, log.Message.Split(Environment.NewLine).Length);
        Assert.Equal(OfflineAction.Add, entries[added.ID].OfflineAction);
        Assert.True(entries.ContainsKey(group.ID) && !entries.ContainsKey(duplicateGroup.ID));
        Assert.Equal("new.example.test", entries[updated.ID].Host);
        Assert.Equal("item", entries[linked.ID].SourceItemID);
        // Deleting an entry also removes the sub connection whose ParentID points at it.
        Assert.False(entries.ContainsKey(deleted.ID) || entries.ContainsKey(subConnection.ID));
        // Moving prefixes each ;-separated group with Old\, turning A;B into Old\A;Old\B, and
        // clears CreationSource.
        Assert.Equal((@"Old\A;Old\B", ""), (entries[moved.ID].Group, entries[moved.ID].CreationSource));
        Assert.Equal(("{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}", "This entry is expired."), (entries[expired.ID].Status, entries[expired.ID].StatusMessage));
    }

    [Fact]
    public void ProcessResultRefusesIncompleteOrForeignResults()
    {
        var engine = Open(administrator: true);
        // Both results share one action; they differ only in the completed task count or the
        // repository ID.
        var action = new SyncConnectionAction { Source = SyncEntry(engine), NewConnections = new[] { new Connection { Name = "new" } } };
        var incomplete = new SyncConnectionResult(1, engine.DataSource.IDString, engine.RepositoryID);
        var foreign = new SyncConnectionResult(1, engine.DataSource.IDString, "other") { CompletedTaskCount = 1 };
        incomplete.AddAction(action);
        foreign.AddAction(action);

        // Each refusal returns null and writes nothing, so only the sync entry itself remains.
        Assert.Null(SyncTypeManager.ProcessResult(engine, incomplete));
        Assert.Null(SyncTypeManager.ProcessResult(engine, foreign));
        Assert.Single(engine.Connections);
    }

    [Fact]
    public void SynchronizeRefusesNonAdministratorsWhenTheSettingIsOff()
    {
        var engine = Open(administrator: false);
        var entry = SyncEntry(engine);

        // Without the setting a non-administrator is refused, and no synchronization date is
        // recorded.
        Assert.Contains("Synchronization can only be started by an administrator.", Console(() => SyncTypeManager.Synchronize(engine, entry), o => o.Contains("administrator")));
        Assert.Null(SyncTypeManager.GetLastSynchronizationDate(entry.ID));
    }

    [Fact]
    public void SynchronizeGoesThroughTemporaryAccess()
    {
        var engine = Open(administrator: false, nonAdministratorsMaySync: true);
        var entry = SyncEntry(engine);

        // With the setting on but no grant, the run is refused.
        Assert.Contains("Unable to execute this action.", Console(() => SyncTypeManager.Synchronize(engine, entry), o => o.Contains("Unable")));
        // An hour-long grant of the Synchronize right on this entry to the data source's user.
        Execute("INSERT INTO TemporaryAccess VALUES (@p0, @p1, 'Synchronize', NOW() + INTERVAL 1 HOUR)", entry.ID.ToString(), engine.DataSource.UserName);
        // Answering n to the prompt cancels, so no date is recorded; answering y then lets the run
        // finish.
        Console(() => SyncTypeManager.Synchronize(engine, entry), o => o.Contains("(y/n)"), input: "n\n");
        Assert.Null(SyncTypeManager.GetLastSynchronizationDate(entry.ID));
        Console(() => SyncTypeManager.Synchronize(engine, entry), o => o.Contains("Synchronizer added"), input: "y\n");
        Assert.NotNull(SyncTypeManager.GetLastSynchronizationDate(entry.ID));
    }

    [Fact]
    public void SynchronizeAllSkipsWhenNotAllowed()
    {
        var engine = Open(administrator: false);
        var entry = SyncEntry(engine);
        SyncTypeManager.SynchronizeAll(engine);
        // The only user row now names someone else, so the data source's user has no row, although
        // an administrator exists.
        Execute("UPDATE Users SET Name = 'someone else', IsAdministrator = 1");
        SyncTypeManager.SynchronizeAll(engine);
        // Half a second for any run started in the background to record a date.
        Thread.Sleep(500);
        Assert.Null(SyncTypeManager.GetLastSynchronizationDate(entry.ID));

        // Restores the name; the row keeps the administrator flag set above.
        Execute("UPDATE Users SET Name = @p0", engine.DataSource.UserName);
        // Two runs at once, while the app's thread is busy, would both fetch before either writes.
        ThreadManager.Invoke(() => { SyncTypeManager.SynchronizeAll(engine); SyncTypeManager.SynchronizeAll(engine); Thread.Sleep(2000); }, false, false, false);
        Thread.Sleep(1000);
        // Waits for a recorded date with no run in progress; the next check shows the two
        // overlapping calls wrote ws1 only once.
        Assert.True(SpinWait.SpinUntil(() => SyncTypeManager.GetLastSynchronizationDate(entry.ID) != null && !SyncTypeManager.Running, 10000));
        Assert.Single(engine.Connections, c => c.Name == "ws1");
    }

    [Fact]
    public void GetDefaultActionFollowsTheOption()
    {
        var entry = new Connection();
        Assert.Equal(OpenConnectionMode.DoNothing, SyncTypeManager.GetDefaultAction(null));
        // Replaces the process-wide options, which stay replaced for any later test in this
        // process.
        OptionManager.Options = new ApplicationOptions { DefaultSynchronizerAction = DefaultEntryAction.EditEntry };
        Assert.Equal(OpenConnectionMode.Edit, SyncTypeManager.GetDefaultAction(entry));    }

    [Fact]
    public void FindMatchesADescriptorByTypeAndSubType()
    {
        var engine = Open(administrator: true);

        // Matching needs ConnectionType Sync as well as the sync type; the engine overload matches
        // type and sub type, so EC2 with sub type other finds none.
        Assert.IsType<BitwardenSyncDescriptor>(SyncTypeManager.Find(new Connection { ConnectionType = ConnectionType.Sync, Sync = { SyncType = SyncConnectionType.Bitwarden } }));
        Assert.Null(SyncTypeManager.Find(new Connection { ConnectionType = ConnectionType.Group, Sync = { SyncType = SyncConnectionType.Bitwarden } }));
        Assert.IsType<EC2SyncDescriptor>(SyncTypeManager.Find(engine, SyncConnectionType.EC2, null));
        Assert.Null(SyncTypeManager.Find(engine, SyncConnectionType.EC2, "other"));
    }
}
