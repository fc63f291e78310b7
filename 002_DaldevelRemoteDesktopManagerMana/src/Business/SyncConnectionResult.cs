/*
 * Gathers the actions of several sync runs for one vault. Each run bumps CompletedTaskCount toward
 * the expected TaskCount given at construction.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncConnectionResult
    {
        private readonly List<SyncConnectionAction> actions = new List<SyncConnectionAction>();

        public SyncConnectionResult(int taskCount, string dataSourceId, string repositoryId)
        {
            TaskCount = taskCount;
            DataSourceId = dataSourceId;
            RepositoryId = repositoryId;
        }

        public int TaskCount { get; }

        /// <summary>
        /// Raised by SyncTypeDescriptor.Sync after each run; a run that throws does not count.
        /// </summary>
        public int CompletedTaskCount { get; set; }

        public string DataSourceId { get; }

        public string RepositoryId { get; }

        /// <summary>
        /// A copy, so actions added later do not appear in an array already returned.
        /// </summary>
        public SyncConnectionAction[] Actions => actions.ToArray();

        public void AddAction(SyncConnectionAction action) => actions.Add(action);
    }
}
