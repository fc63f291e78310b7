/*
 * Runs each sync source end to end on a wiped database and checks the non-sync entries it leaves.
 * SyncEntry saves a sync entry that files found items under Found and mismatched ones under Old,
 * Synchronize runs it with the console captured, and Entries groups what was written by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;
using static DataSourceFixture;

// Needs what .ci/run starts: slapd with tests/ldap, moto at AWS_ENDPOINT_URL_EC2, stubs/bw on PATH.
public class SyncDescriptorTests
{
    private static Connection SyncEntry(ConnectionEngine engine, SyncConnectionType type, string host, string userName, string password, SyncSettings settings)
    {
        (settings.SyncType, settings.DestinationGroup, settings.EntryMismatchDestinationGroup) = (type, "Found", "Old");
        return Save(engine, new Connection { Name = type.ToString(), ConnectionType = ConnectionType.Sync, Host = host, UserName = userName, Password = password, Sync = settings });
    }

    private static string Synchronize(ConnectionEngine engine, Connection entry)
    {
        // Waiting stops at the first output such as "Synchronizer added", an error, or "No new";
        // with none of these it gives up after 10 s.
        return Console(() => SyncTypeManager.Synchronize(engine, entry), o => Regex.IsMatch(o, "Synchronizer [a-z]|Error|No new"));
    }

    private static ILookup<string, Connection> Entries(ConnectionEngine engine)
    {
        return engine.Connections.Where(c => c.ConnectionType != ConnectionType.Sync).ToLookup(c => c.Name);
    }

    [Fact]
    public void ActiveDirectorySyncWritesTheDomainsComputers()
    {
        var engine = Open(administrator: true);
        Synchronize(engine, SyncEntry(engine, SyncConnectionType.ActiveDirectory, "localhost", "cn=sync,dc=example,dc=test", "secret", new SyncSettings { Domain = "example.test" }));

        var entries = Entries(engine);
        var ws1 = entries["ws1"].Single();
        // Entries for ws1 and ws2 come with a Found group entry beside them; each host gets the
        // domain appended, so ws1 becomes ws1.example.test, saved as RDP in Found.
        Assert.Equal(new[] { "Found", "ws1", "ws2" }, entries.Select(e => e.Key).OrderBy(n => n));
        Assert.Equal(("ws1.example.test", ConnectionType.RDP, "Found"), (ws1.Host, ws1.ConnectionType, ws1.Group));
    }

    [Fact]
    public void ASourceThatRefusesTheCredentialsWritesNothing()
    {
        var engine = Open(administrator: true);
        // The same account with a wrong password prints an error and writes nothing, not even the
        // Found group.
        var output = Synchronize(engine, SyncEntry(engine, SyncConnectionType.ActiveDirectory, "localhost", "cn=sync,dc=example,dc=test", "wrong", new SyncSettings { Domain = "example.test" }));

        Assert.Contains("Error:", output);
        Assert.Empty(Entries(engine));
    }

    [Fact]
    public void EC2SyncWritesTheRegionsInstances()
    {
        var engine = Open(administrator: true);
        // A fresh GUID as the Name tag keeps this instance apart from any already in the emulated
        // region.
        var name = Guid.NewGuid().ToString();
        using var ec2 = new AmazonEC2Client(new BasicAWSCredentials("key", "secret"), RegionEndpoint.EUWest1);
        var tags = new TagSpecification { ResourceType = ResourceType.Instance, Tags = new() { new Tag("Name", name) } };
        var instance = ec2.RunInstancesAsync(new RunInstancesRequest("ami-12345678", 1, 1) { TagSpecifications = new() { tags } }).Result.Reservation.Instances[0];
        var untagged = ec2.RunInstancesAsync(new RunInstancesRequest("ami-12345678", 1, 1)).Result.Reservation.Instances[0];

        Synchronize(engine, SyncEntry(engine, SyncConnectionType.EC2, null, "key", "secret", new SyncSettings { Region = "eu-west-1" }));

        var entries = Entries(engine);
        // A Name-tagged instance becomes an entry of that name with its public IP as host; an
        // untagged one is named by its instance ID.
        Assert.Equal(instance.PublicIpAddress, entries[name].Single().Host);
        Assert.Equal(untagged.InstanceId, entries[untagged.InstanceId].Single().SourceItemID);
    }

    [Fact]
    public void BitwardenSyncWritesCredentialsAndASecondSyncFollowsTheSource()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("BITWARDENCLI_APPDATA_DIR", folder);
        // Each argument is id/password: "mail/old" yields an item with id and name mail, user name
        // user and password old, in a vault whose master password is master.
        var vault = (params string[] items) => File.WriteAllText(Path.Combine(folder, "vault.json"), JsonSerializer.Serialize(new
        {
            password = "master",
            items = items.Select(i => i.Split('/')).Select(i => new { id = i[0], name = i[0], login = new { username = "user", password = i[1] } }),
        }));

        foreach (var mismatch in Enum.GetValues<SyncEntryMismatchAction>())
        {
            var engine = Open(administrator: true);
            Save(engine, new Connection { Name = "linked", ConnectionType = ConnectionType.Credential });
            var entry = SyncEntry(engine, SyncConnectionType.Bitwarden, null, null, "master", new SyncSettings { EntryMismatchAction = mismatch });
            vault("mail/old", "gone/old");
            Synchronize(engine, entry);
            var mail = Entries(engine)["mail"].Single();
            Assert.Equal(("user", "old", "Found", entry.ID.ToString()), (mail.UserName, mail.Password, mail.Group, mail.CreationSource));

            // The second vault changes mail's password, drops gone, and adds an item named linked
            // that matches the credential saved above.
            vault("mail/new", "linked/old");
            Synchronize(engine, entry);

            var entries = Entries(engine);
            Assert.Equal("new", entries["mail"].Single().Password);
            // Linked is matched rather than duplicated: the one entry named linked now carries the
            // item's ID.
            Assert.Equal("linked", entries["linked"].Single().SourceItemID);
            Assert.Equal(mismatch != SyncEntryMismatchAction.Delete, entries.Contains("gone"));
            // Move nests the group as Old\Found; when gone was deleted, the Found fallback here
            // and the null status below still make both checks pass.
            Assert.Equal(mismatch == SyncEntryMismatchAction.Move ? @"Old\Found" : "Found", entries["gone"].SingleOrDefault()?.Group ?? "Found");
            Assert.Equal(mismatch == SyncEntryMismatchAction.Expire, entries["gone"].SingleOrDefault()?.Status != null);
        }
    }
}
