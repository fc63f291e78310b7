using System.Collections.Generic;
using System.Linq;
using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;

namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    /// <summary>
    /// The instances of the entry's region, with its user name and password as access key and
    /// secret, as RDP entries; a terminated instance is gone.
    /// </summary>
    public class EC2SyncDescriptor : SyncTypeDescriptor
    {
        public override SyncConnectionType ConnectionType => SyncConnectionType.EC2;

        protected override IEnumerable<Connection> Fetch(Connection connection)
        {
            using var ec2 = new AmazonEC2Client(new BasicAWSCredentials(connection.UserName, connection.Password), RegionEndpoint.GetBySystemName(connection.Sync.Region));
            var reservations = ec2.DescribeInstancesAsync(new DescribeInstancesRequest()).GetAwaiter().GetResult().Reservations ?? new List<Reservation>();

            return reservations.SelectMany(r => r.Instances).Where(i => i.State.Name != InstanceStateName.Terminated).Select(instance => new Connection
            {
                ConnectionType = Business.ConnectionType.RDP,
                SourceItemID = instance.InstanceId,
                Name = instance.Tags?.FirstOrDefault(t => t.Key == "Name")?.Value ?? instance.InstanceId,
                Host = instance.PublicIpAddress ?? instance.PrivateIpAddress,
            }).ToArray();
        }
    }
}
