using System;

namespace Daldevel.RemoteDesktopManager.Business.ServerConnections
{
    /// <summary>
    /// One kind of sync entry: it fetches its source's items and reports them in a result.
    /// </summary>
    public abstract class SyncTypeDescriptor
    {
        public abstract SyncConnectionType ConnectionType { get; }

        public virtual string SubType => string.Empty;

        public virtual bool SupportTemplateGroup => false;

        protected ConnectionEngine Engine { get; private set; }

        public SyncTypeDescriptor NewInstance(ConnectionEngine engine)
        {
            var instance = (SyncTypeDescriptor)MemberwiseClone();
            instance.Engine = engine;
            return instance;
        }

        public virtual void Sync(SyncConnectionResult result, Connection connection)
        {
            throw new NotSupportedException(GetType().Name + " cannot fetch from its source yet.");
        }
    }
}
