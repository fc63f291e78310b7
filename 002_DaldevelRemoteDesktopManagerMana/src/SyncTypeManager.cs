/*
 * Keeps a registry of sync type descriptors, runs synchronizer connections through them, and
 * applies what they return to the data source. A run can cover every synchronizer in the
 * background, started by a one-second timer or by Tick. It can also cover one connection on demand
 * through Synchronize. Both paths go through DoSynchronize, where a fresh descriptor instance
 * fills a SyncConnectionResult. ProcessResult then turns that result into saves, deletes, moves
 * and expirations inside one data source batch, and returns a log of messages. The descriptor
 * list, the last-sync dates, the Running flag and two tick counters are static state shared by
 * every caller.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.ServerConnections;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SyncTypeManager
    {
        /// <summary>
        /// Filled once by Load and never changed afterwards; its order decides which descriptor
        /// Find returns first. SynchronizeAll also locks on this list so that checking and setting
        /// Running happen as one step.
        /// </summary>
        private static readonly List<SyncTypeDescriptor> descriptors = new List<SyncTypeDescriptor>();
        /// <summary>
        /// Keyed by synchronizer connection ID. It is private, written only by
        /// SetLastSynchronizationDate and never persisted here, so it only covers runs started in
        /// this process.
        /// </summary>
        private static readonly Dictionary<Guid, System.DateTime> lastSynchronizationDates = new Dictionary<Guid, System.DateTime>();
        /// <summary>
        /// Set by Tick before its first SynchronizeAll and cleared only by Reset, so Tick starts at
        /// most one run between resets.
        /// </summary>
        private static bool synched = false;
        /// <summary>
        /// Counts calls to Tick and wraps back to 0 once it passes 30.
        /// </summary>
        private static int tickCount;
        /// <summary>
        /// Counts timer Elapsed events, which come once a second, and is compared against the
        /// option's minute value times 60.
        /// </summary>
        private static int forceRefreshTickCount;

        /// <summary>
        /// Runs Load on first use of any member, so the refresh timer starts as soon as the class
        /// is first touched.
        /// </summary>
        static SyncTypeManager()
        {
            Load();
        }

        /// <summary>
        /// Returns a copy, so callers cannot add to or remove from the registry.
        /// </summary>
        public static SyncTypeDescriptor[] Descriptors
        {
            get { return descriptors.ToArray(); }
        }

        /// <summary>
        /// Checked at the start of SynchronizeAll and again before each connection in its loop, so
        /// setting it during a run stops the remaining connections once the current one finishes.
        /// </summary>
        public static bool Disabled { get; set; }

        /// <summary>
        /// Only SynchronizeAll reads and sets this flag; the on-demand Synchronize path ignores it.
        /// </summary>
        public static bool Running { get; private set; }

        /// <summary>
        /// Raised and lowered around each descriptor.Sync call in DoSynchronize.
        /// </summary>
        public static int RunningSynchronizerCount { get; set; }

        public static Timer TimerForceRefresh { get; set; }

        public static Connection[] SyncConnections(ConnectionEngine engine)
        {
            return GetSynchronizersList(engine);
        }

        /// <summary>
        /// Returns the shared registry instance rather than a new one, and returns null for a null
        /// connection, a non-sync connection or one with no match. A null subtype on either side
        /// counts as an empty string.
        /// </summary>
        public static SyncTypeDescriptor Find(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.Sync)
            {
                return null;
            }

            foreach (var syncTypeDescriptor in descriptors)
            {
                // The same subtype, in any letter case, as the Find overload below.
                if (syncTypeDescriptor.ConnectionType == connection.Sync.SyncType &&
                    syncTypeDescriptor.SubType.NullToEmpty().Equals(connection.Document.ConnectionSubType.NullToEmpty(), StringComparison.OrdinalIgnoreCase))
                {
                    return syncTypeDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the overload above, it returns NewInstance(engine), so each run works on its own
        /// descriptor object. For example, a null connectionSubType matches a descriptor whose
        /// SubType is "" or null, and "abc" matches "ABC".
        /// </summary>
        public static SyncTypeDescriptor Find(ConnectionEngine engine, SyncConnectionType connectionType, string connectionSubType)
        {
            EngineCurrencyManager.AssertNotNull(ref engine);
            foreach (var syncTypeDescriptor in descriptors)
            {
                if (syncTypeDescriptor.ConnectionType == connectionType &&
                    syncTypeDescriptor.SubType.NullToEmpty().Equals(connectionSubType.NullToEmpty(), StringComparison.OrdinalIgnoreCase))
                {
                    return syncTypeDescriptor.NewInstance(engine);
                }
            }

            return null;
        }

        /// <summary>
        /// Only the global option decides the mode; the connection is used just for the null check.
        /// A null connection and any unlisted option value both give DoNothing.
        /// </summary>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            if (connection == null)
            {
                return OpenConnectionMode.DoNothing;
            }

            DefaultEntryAction action = OptionManager.Options.DefaultSynchronizerAction;

            switch (action)
            {
                case DefaultEntryAction.DoNothing:
                    return OpenConnectionMode.DoNothing;

                case DefaultEntryAction.SynchronizeConnections:
                    return OpenConnectionMode.Synchronize;

                case DefaultEntryAction.EditEntry:
                    return OpenConnectionMode.Edit;

                case DefaultEntryAction.SynchronizeConnectionsInTab:
                    return OpenConnectionMode.SynchronizeInTab;

                default:
                    return OpenConnectionMode.DoNothing;
            }
        }

        /// <summary>
        /// Gives null for any ID that has not been through DoSynchronize in this process.
        /// </summary>
        public static System.DateTime? GetLastSynchronizationDate(Guid connectionId)
        {
            if (lastSynchronizationDates.TryGetValue(connectionId, out var lastsync))
            {
                return lastsync;
            }
            
            return null;
        }

        /// <summary>
        /// Builds "Sync" plus the enum name plus the subtype. For example, an enum value named T
        /// with subtype "Ab" gives "SyncTAb", while a null or empty subtype gives "SyncT".
        /// </summary>
        public static string GetTypeID(SyncConnectionType connectionType, string connectionSubType)
        {
            if (string.IsNullOrEmpty(connectionSubType))
            {
                return "Sync" + connectionType.ToString();
            }

            return "Sync" + connectionType.ToString() + connectionSubType;
        }

        /// <summary>
        /// Applies each action in order. Within one action it handles added item-ID connections,
        /// then deletions, moves, expirations and updates, and saves new connections last. It
        /// returns the log of every message written.
        /// </summary>
        public static SyncConnectionLog ProcessResult(ConnectionEngine engine, SyncConnectionResult result)
        {
            // Nothing is applied when some tasks did not complete, when there are no actions, or
            // when the data source and repository recorded in the result are no longer the current
            // ones, for example after the user switched repository during a sync.
            if (result.TaskCount != result.CompletedTaskCount ||
                result.Actions.Length == 0 ||
                !RepositoryManager.IsCurrentRepository(result.DataSourceId, result.RepositoryId))
            {
                return null;
            }

            EngineCurrencyManager.AssertNotNull(ref engine);

            var dataSource = engine.DataSource;
            var log = new SyncConnectionLog();

            // All writes go between BeginBatch and EndBatch, and EndBatch sits in finally so the
            // batch is closed even on error. An exception is logged silently and swallowed, which
            // skips every remaining item and action, but the VPN handling and view refresh still
            // run.
            ThreadManager.Invoke(() =>
            {
                dataSource.BeginBatch(engine);

                try
                {
                    var actions = result.Actions;
                    var actionCount = actions.Length;
                    var actionIndex = 0;

                    foreach (var action in actions)
                    {
                        actionIndex++;
                        string actionIndexText = string.Empty;

                        // Suffix for the progress text. For example, the second of three actions
                        // shows " [2/3] - ", while a lone action gets no suffix.
                        if (actionCount > 1)
                        {
                            actionIndexText = string.Format(" [{0}/{1}] - ", actionIndex, actionCount);
                        }

                        //Add
                        var count = action.AddedItemIDConnections.Length;
                        var addedItemIdIndex = 0;

                        // These are saved with a null third argument, unlike the later saves.
                        foreach (var newConnection in action.AddedItemIDConnections)
                        {
                            addedItemIdIndex++;
                            UIService.ShowBackgroundWaitProgress(addedItemIdIndex, count, UIResources.lblSynchronizer + " - " + UIResources.lblAdding + "..." + actionIndexText);

                            ConnectionManager.SaveConnection(engine, newConnection, null);

                            var msg = string.Format(BusinessResources.LogMessage_SyncAddedItemIDConnectionX, newConnection.GetNameExpanded(engine));
                            LogManager.LogConnectionInformation(engine, new LogConnectionInformationInfo(action.Source, dataSource.IDString, action.Source.RepositoryID, msg));
                            log.AddMessage(msg);
                        }

                        //Delete
                        count = action.DeletedConnections.Length;
                        var deletedConnectionsIndex = 0;

                        foreach (var deleteConnection in action.DeletedConnections)
                        {
                            deletedConnectionsIndex++;
                            UIService.ShowBackgroundWaitProgress(deletedConnectionsIndex, count, UIResources.lblSynchronizer + " - " + MsgResources.Deleting + actionIndexText);

                            // A top-level entry is deleted together with its sub-connections,
                            // which are looked up before the parent is deleted. A legacy child is
                            // not deleted on its own: it is removed from its parent, and the
                            // parent is saved.
                            if (deleteConnection.ParentLegacy == null)
                            {
                                var subConnections = dataSource.Engine.FindSubConnections(deleteConnection);

                                ConnectionManager.DeleteConnection(engine, deleteConnection);
                                subConnections.ForEach(c => ConnectionManager.DeleteConnection(engine, c));
                            }
                            else
                            {
                                var parent = deleteConnection.ParentLegacy;
                                parent.RemoveChildLegacy(deleteConnection);
                                ConnectionManager.SaveConnection(engine, parent);
                            }

                            var msg = string.Format(BusinessResources.LogMessage_SyncDeletedConnectionX, deleteConnection.GetNameExpanded(engine));
                            LogManager.LogConnectionInformation(engine, new LogConnectionInformationInfo(action.Source, dataSource.IDString, action.Source.RepositoryID, msg));
                            log.AddMessage(msg);
                        }

                        //Move
                        count = action.MovedConnections.Length;
                        var movedConnectionIndex = 0;

                        foreach (var connectionToMove in action.MovedConnections)
                        {
                            movedConnectionIndex++;
                            UIService.ShowBackgroundWaitProgress(movedConnectionIndex, count, UIResources.lblSynchronizer + " - " + MsgResources.Moving + actionIndexText);

                            // Detaches the entry first. A legacy child is also removed from its
                            // parent's child list, and the parent is saved before the entry itself
                            // is moved.
                            if (connectionToMove.IsSubConnection)
                            {
                                ActionManager.UnParentSubConnections(engine, connectionToMove.ToSingleArray());
                            }
                            else if (connectionToMove.IsChildLegacy)
                            {
                                var parent = connectionToMove.ParentLegacy;
                                ActionManager.UnParentSubConnections(engine, connectionToMove.ToSingleArray());
                                parent.RemoveChildLegacy(connectionToMove);
                                ConnectionManager.SaveConnection(engine, parent);
                            }

                            // Each group path is placed under the source's mismatch destination
                            // group. For example, destination "Old" with groups "A" and "B\C"
                            // gives "Old\A;Old\B\C". A group entry uses its single Group. An entry
                            // with no groups ends up with an empty Group.
                            var newGroup = string.Empty;

                            if (connectionToMove.ConnectionType == ConnectionType.Group)
                            {
                                newGroup = action.Source.Sync.EntryMismatchDestinationGroup + @"\" + connectionToMove.Group;
                            }
                            else
                            {
                                foreach (var group in connectionToMove.Groups)
                                {
                                    if (string.IsNullOrEmpty(newGroup))
                                    {
                                        newGroup = action.Source.Sync.EntryMismatchDestinationGroup + @"\" + group;
                                    }
                                    else
                                    {
                                        newGroup = newGroup + ";" + action.Source.Sync.EntryMismatchDestinationGroup + @"\" + group;
                                    }
                                }
                            }

                            connectionToMove.Group = newGroup;

                            //Clear connection creation source so it does not flag as a sync connection
                            connectionToMove.CreationSource = string.Empty;

                            ConnectionManager.SaveConnection(engine, connectionToMove);
                            // The log names only the destination group, not the full new path.
                            var msg = string.Format(BusinessResources.LogMessage_SyncMovedConnectionXToY, connectionToMove.GetNameExpanded(engine), action.Source.Sync.EntryMismatchDestinationGroup);

                            LogManager.LogConnectionInformation(engine, new LogConnectionInformationInfo(action.Source, dataSource.IDString, action.Source.RepositoryID, msg));
                            log.AddMessage(msg);
                        }

                        //Expired
                        count = action.ExpiredConnections.Length;
                        var expiredConnectionsIndex = 0;

                        foreach (var expiredConnection in action.ExpiredConnections)
                        {
                            expiredConnectionsIndex++;
                            UIService.ShowBackgroundWaitProgress(expiredConnectionsIndex, count, UIResources.lblSynchronizer + " - " + UIResources.lblExpiring + "..." + actionIndexText);

                            //Clear connection creation source so it does not flag as a sync connection
                            expiredConnection.CreationSource = string.Empty;

                            // Marks the entry with a fixed status identifier. The message shown is
                            // the source's own expiration text, or the default one when that text
                            // is empty.
                            expiredConnection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";

                            if (string.IsNullOrEmpty(action.Source.Sync.EntryMismatchExpirationMessage))
                            {
                                expiredConnection.StatusMessage = MsgResources.ThisEntryIsExpired;
                            }
                            else
                            {
                                expiredConnection.StatusMessage = action.Source.Sync.EntryMismatchExpirationMessage;
                            }

                            ConnectionManager.SaveConnection(engine, expiredConnection);
                            var msg = string.Format(BusinessResources.LogMessage_SyncExpiredConnectionX, expiredConnection.GetNameExpanded(engine));
                            LogManager.LogConnectionInformation(engine, new LogConnectionInformationInfo(action.Source, dataSource.IDString, action.Source.RepositoryID, msg));
                            log.AddMessage(msg);
                        }

                        //Updated
                        count = action.UpdatedConnections.Length;
                        var updatedConnectionsIndex = 0;

                        foreach (var connection in action.UpdatedConnections)
                        {
                            updatedConnectionsIndex++;
                            UIService.ShowBackgroundWaitProgress(updatedConnectionsIndex, count, UIResources.lblSynchronizer + " - " + UIResources.lblUpdating + "..." + actionIndexText);
                            ConnectionManager.SaveConnection(engine, connection);
                            var msg = string.Format(BusinessResources.LogMessage_SyncUpdatedConnectionX, connection.GetNameExpanded(engine));
                            LogManager.LogConnectionInformation(engine, new LogConnectionInformationInfo(action.Source, dataSource.IDString, action.Source.RepositoryID, msg));
                            log.AddMessage(msg);
                        }

                        //Add

                        Connection[] newConnections = action.NewConnections.OrderByDescending(c => c.ConnectionType == ConnectionType.Group).ThenBy(c => c.ConnectionType).ToArray();
                        
                        // Hub data sources save the whole set in one call under an indeterminate
                        // progress bar. That path skips the duplicate-group check and writes no
                        // per-connection log messages.
                        if (engine.DataSource.IsHub || engine.DataSource.IsHubPersonal)
                        {
                            UIManager.ShowWaitProgress(UIResources.lblSynchronizer + " - " + MsgResources.Saving, WaitProgressMode.Indeterminate);
                            dataSource.SaveConnections(engine, newConnections);
                        }
                        else
                        {
                            count = newConnections.Length;
                            var newConnectionsIndex = 0;

                            foreach (var c in newConnections)
                            {
                                newConnectionsIndex++;
                                UIService.ShowBackgroundWaitProgress(newConnectionsIndex, count, UIResources.lblSynchronizer + " - " + MsgResources.Saving + actionIndexText);

                                //Skip groups that already exist
                                if (c.ConnectionType == ConnectionType.Group && GroupConnectionTypeManager.IsDuplicate(engine, c, false, true))
                                {
                                    continue;
                                }

                                //Done last to allow already inserted folder to be loaded in the process
                                c.OfflineAction = OfflineAction.Add;
                                ConnectionManager.SaveConnection(engine, c);

                                var msg = string.Format(BusinessResources.LogMessage_SyncAddedConnectionX, c.GetNameExpanded(engine));
                                LogManager.LogConnectionInformation(engine, new LogConnectionInformationInfo(action.Source, dataSource.IDString, action.Source.RepositoryID, msg));
                                log.AddMessage(msg);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    LogManager.LogSilentError(e);
                }
                finally
                {
                    dataSource.EndBatch(engine);
                    UIManager.HideWaitProgress();

                    // The VPN decision uses only the first action's source. ApplicationClose mode
                    // closes the VPN without asking. PromptOnClose asks the user and, on
                    // confirmation, closes with force. A VPN mode of None never closes.
                    if (result.Actions.Length > 0 && result.Actions[0].Source != null)
                    {
                        var vpn = result.Actions[0].Source.VPN;

                        var close = vpn != null && vpn.CloseMode == VPNCloseMode.ApplicationClose && vpn.Mode != VPNMode.None;
                        var forceClose = false;

                        if (vpn != null && vpn.CloseMode == VPNCloseMode.PromptOnClose && vpn.Mode != VPNMode.None)
                        {
                            close = UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmCloseVPN, result.Actions[0].Source.VPN.VPNName));
                            if (close)
                            {
                                forceClose = true;
                            }
                        }

                        if (close)
                        {
                            VPNManager.CloseVPN(engine, result.Actions[0].Source, forceClose);
                        }
                    }
                }



                // Runs after the finally block, so the view refreshes once the batch has been
                // closed.
                UIService.RefreshView();
            }, false, false, false);


            return log;
        }

        /// <summary>
        /// Lets the next run of Tick calls start another SynchronizeAll; the timer counter is left
        /// alone.
        /// </summary>
        public static void Reset()
        {
            synched = false;
            tickCount = 0;
        }

        /// <summary>
        /// Collects the synchronizers of the data source engine, the user engine and the global
        /// engine, in that order. Any exception is logged at debug level and gives an empty array,
        /// not a partial list.
        /// </summary>
        public static Connection[] GetSynchronizersList(ConnectionEngine engine)
        {
            try
            {
                var syncList = new List<Connection>();

                syncList.AddRange(engine.Sync);
                syncList.AddRange(engine.UserEngine.Sync);
                syncList.AddRange(engine.GlobalEngine.Sync);

                return syncList.ToArray();
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }

            return Array.Empty<Connection>();
        }

        /// <summary>
        /// Runs automatic synchronization for every synchronizer on a background task. Each one
        /// gets its own result with a task count of 1 and is applied right away through
        /// ProcessResult. The returned log is not shown to the user.
        /// </summary>
        public static void SynchronizeAll(ConnectionEngine engine)
        {
            if (SyncTypeManager.Disabled)
            {
                return;
            }

            EngineCurrencyManager.AssertNotNull(ref engine);
            
            // Returns quietly when a non-administrator may not synchronize, when the data source
            // is offline, or when it supports security but nobody is logged in.
            if ((!engine.IsAdminOrVaultOwner && engine.DataSourceSettings.EnableSynchronizationByNonAdministrators == false) ||
                engine.DataSource.IsOffline ||
                (!engine.DataSource.IsLogged && engine.DataSource.IsSecuritySupported))
            {
                return;
            }

            var syncs = SyncConnections(engine);

            if (syncs.Length == 0)
            {
                return;
            }

            // Clones are taken before the background task starts, so the loop works on a fixed
            // snapshot of the synchronizers.
            var syncArray = new Connection[syncs.Length];

            for (var index = 0; index < syncArray.Length; index++)
            {
                syncArray[index] = syncs[index].Clone(true, false);
            }

            // One run at a time: the timer and Tick skip their run while another is going.
            lock (descriptors)
            {
                if (Running)
                {
                    return;
                }

                Running = true;
            }

            // The finally clears Running however the loop ends, including an early return on
            // Disabled or an exception.
            Task.Factory.StartNew(() =>
            {
                bool validateTemporaryAccess = false;
                try
                {
                    foreach (var connection in syncArray)
                    {
                        if (Disabled)
                        {
                            return;
                        }

                        // The temporary access cache is refreshed at most once per run, at the
                        // first connection the role cannot execute. Any connection not granted
                        // Synchronize is skipped.
                        if (engine.Role.CanExecute(connection) == false)
                        {
                            if (!validateTemporaryAccess)
                            {
                                TemporaryAccessManager.RefreshCache(engine);
                                validateTemporaryAccess = true;
                            }

                            if (TemporaryAccessManager.ValidateTemporaryAccess(engine, connection, SecurityRoleRight.Synchronize) !=
                                TemporaryAccessResult.Granted)
                            {
                                continue;
                            }
                        }
                        
                        // These IDs are read for each connection, so ProcessResult can reject a
                        // result if the repository changed while that synchronizer ran.
                        string dataSourceId = engine.DataSource.ID.ToString();
                        string repositoryId = engine.RepositoryID;

                        //
                        // Check if sync connection need to open a VPN Connection first
                        //
                        if (connection.Sync.AutomaticSync && connection.VPN.Mode != VPNMode.None)
                        {
                            // Opened only for automatic synchronizers, since DoSynchronize returns
                            // early for the others when force is false.
                            ThreadManager.Invoke(() => {
                                VPNManager.OpenVPN(engine, connection);
                            }, false, false, false);
                        }

                        var result = new SyncConnectionResult(1, dataSourceId, repositoryId);
                        DoSynchronize(engine, result, connection, force: false);
                        ProcessResult(engine, result);
                    }
                }
                finally
                {
                    Running = false;
                }
            });
        }

        /// <summary>
        /// Starts the one-second refresh timer and registers three descriptors. Their order sets
        /// which one Find picks when two would match.
        /// </summary>
        static void Load()
        {
            TimerForceRefresh = new Timer();
            TimerForceRefresh.Interval = 1000;
            TimerForceRefresh.Elapsed += TimerForceRefresh_Tick;
            TimerForceRefresh.Start();

            descriptors.Add(new ActiveDirectorySyncDescriptor());
            descriptors.Add(new BitwardenSyncDescriptor());
            descriptors.Add(new EC2SyncDescriptor());
        }

        /// <summary>
        /// When forced refresh is off, the counter is zeroed so a later enable starts counting from
        /// scratch. For example, a timer option of 5 starts SynchronizeAll on the 300th tick, about
        /// five minutes. A value of 0 makes every tick qualify. Any run already in progress makes
        /// SynchronizeAll return at once.
        /// </summary>
        static void TimerForceRefresh_Tick(object sender, EventArgs e)
        {
            if (!OptionManager.Options.SynchronizerForceAutomaticRefresh)
            {
                forceRefreshTickCount = 0;
                return;
            }

            forceRefreshTickCount++;
            if (forceRefreshTickCount >= OptionManager.Options.SynchronizerAutomaticRefreshTimer * 60)
            {
                forceRefreshTickCount = 0;
                SynchronizeAll(EngineCurrencyManager.DataSourceEngine);
            }
        }

        /// <summary>
        /// The 31st call starts SynchronizeAll once. After that, calls only cycle the counter until
        /// Reset clears synched.
        /// </summary>
        public static void Tick(ConnectionEngine engine)
        {
            tickCount++;

            if (tickCount > 30)
            {
                tickCount = 0;
                if (!synched)
                {
                    synched = true;
                    SynchronizeAll(engine);
                }
            }
        }

        /// <summary>
        /// With force false, it needs AutomaticSync and prepares credentials first. With force
        /// true, both are skipped. It returns silently when execution is disabled in options or no
        /// descriptor matches. The last-sync date is stamped before Sync runs, so a failed run
        /// still updates it.
        /// </summary>
        static void DoSynchronize(ConnectionEngine engine, SyncConnectionResult result, Connection connection, bool force)
        {
            if (connection == null)
            {
                return;
            }

            EngineCurrencyManager.AssertNotNull(ref engine);

            if (!OptionManager.Options.SynchronizerEnableExecution)
            {
                return;
            }

            if (!force)
            {
                if (!connection.Sync.AutomaticSync)
                {
                    return;
                }

                CredentialTypeManager.PrepareCredentials(engine, connection, connection.CredentialConnectionID);
            }

            var syncTypeDescriptor = Find(engine, connection.Sync.SyncType, connection.Sync.ConnectionSubType);

            if (syncTypeDescriptor is null)
            {
                return;
            }

            RunningSynchronizerCount++;

            try
            {
                // For descriptors without template group support, the flag is raised for the call
                // and lowered in finally, even if Sync throws.
                if (syncTypeDescriptor.SupportTemplateGroup == false)
                {
                    TemplateManager.FailOnTemplateGroup = true;
                }

                SetLastSynchronizationDate(connection);
                syncTypeDescriptor.Sync(result, connection);
            }
            finally
            {
                if (syncTypeDescriptor.SupportTemplateGroup == false)
                {
                    TemplateManager.FailOnTemplateGroup = false;
                }

                RunningSynchronizerCount--;
            }
        }

        /// <summary>
        /// Adds the entry, or overwrites it with the current local time.
        /// </summary>
        private static void SetLastSynchronizationDate(Connection connection)
        {
            if (!lastSynchronizationDates.ContainsKey(connection.ID))
            {
                lastSynchronizationDates.Add(connection.ID, DateTime.Now);
            }
            else
            {
                lastSynchronizationDates[connection.ID] = DateTime.Now;
            }
        }

        /// <summary>
        /// Does nothing for a null log. An empty message shows a "nothing new" notice chosen by
        /// sync type, unless silent. Any other message is shown unless silent.
        /// </summary>
        public static void ShowSyncResult(SyncConnectionLog syncConnectionLog, bool isSilent, SyncConnectionType syncConnectionType)
        {
            if (syncConnectionLog == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(syncConnectionLog.Message))
            {
                if (isSilent)
                {
                    return;
                }

                switch (syncConnectionType)
                {
                    case SyncConnectionType.Bitwarden:
                    {
                        UIManager.ShowMessage(MsgResources.NoNewCredentialsFound);
                        break;
                    }
                    default:
                    {
                        UIManager.ShowMessage(MsgResources.NoNewComputerFound);
                        break;
                    }
                }
            }
            else if (!isSilent)
            {
                UIService.ShowSyncResult(syncConnectionLog.Message);
            }
        }

        /// <summary>
        /// Runs one synchronizer on demand with force true, so AutomaticSync is not required. It
        /// first checks for an enterprise data source, administrator rights when the settings
        /// require them, and temporary access. A denied or cancelled access check returns before
        /// any work starts.
        /// </summary>
        public static void Synchronize(ConnectionEngine engine, Connection connection)
        {
            if (!DataSourceManager.IsEnterpriseDataSource(engine))
            {
                RegistrationManager.ShowFeatureNotSupported(engine);
                return;
            }

            if (!engine.IsAdminOrVaultOwner && ConnectionManager.DataSourceSettings.EnableSynchronizationByNonAdministrators == false)
            {
                UIService.ShowErrorMessage(MsgResources.SynchronizationCanOnlyBeStartedByAnAdministrator);
                return;
            }

            if (engine.Role.CanExecute(connection) == false)
            {
                switch (TemporaryAccessManager.ValidateTemporaryAccess(engine, connection, SecurityRoleRight.Synchronize, true, true))
                {
                    case TemporaryAccessResult.Granted:
                        {
                            break;
                        }
                    case TemporaryAccessResult.AccessDenied:
                        {
                            UIService.ShowErrorMessage(MsgResources.UnableToExecuteAction);
                            return;
                        }
                    case TemporaryAccessResult.Cancelled:
                        {
                            return;
                        }
                }
            }

            // Records the current data source and repository, which ProcessResult compares against
            // when the sync finishes.
            var result = new SyncConnectionResult(1, ConnectionManager.DataSourceID, RepositoryManager.RepositoryID);

            // DoSynchronize runs under a wait progress display inside a task that is created here
            // and started only at the end, after the continuation is attached.
            var syncTask = new Task(() =>
            {
                UIService.ShowWaitProgress(MsgResources.Synchronizing,
                    () => { DoSynchronize(engine, result, connection, true); });
            });

            // The continuation has no options, so it runs whether or not the task faulted.
            syncTask.ContinueWith(_ =>
            {
                var log = ProcessResult(engine, result);

                // This exit check comes before the null-log return, so it runs even when nothing
                // was applied.
                if (Managers.AutoOpenManager.CloseOnDisconnnect && Kernel.EmbeddedViewService.ConnectionCount == 0)
                {
                    UIService.ExitApplication();
                }

                if (log == null)
                {
                    return;
                }

                // Unlike ShowSyncResult, this always uses the computer message whatever the sync
                // type.
                if (string.IsNullOrEmpty(log.Message))
                {
                    if (!connection.Sync.IsSilent)
                    {
                        UIService.ShowMessage(MsgResources.NoNewComputerFound);
                    }
                }
                else
                {
                    if (connection.Sync.IsSilent)
                    {
                        return;
                    }
                    else
                    {
                        UIService.ShowSyncResult(log.Message);
                    }
                }
            });

            syncTask.Start();
        }
    }
}
