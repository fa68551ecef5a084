/*
 * Event arguments of TableAdapter's provider events. A ProviderChanging handler may return
 * another provider for the adapter to take instead of NewProvider (null keeps NewProvider).
 */
using System;
using Worm.Provider;

namespace Worm
{
    public sealed class ProviderChangingEventArgs : EventArgs
    {
        public ProviderChangingEventArgs(DbProvider oldProvider, DbProvider newProvider)
        {
            OldProvider = oldProvider;
            NewProvider = newProvider;
        }

        public DbProvider OldProvider { get; }
        public DbProvider NewProvider { get; }
    }

    /// <summary>
    /// Argument of ProviderChangedEventHandler; no caller raises that event yet.
    /// </summary>
    public sealed class ProviderChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised by Factory with a null sender once a new adapter is registered.
    /// </summary>
    public sealed class AdapterCreatedEventArgs : EventArgs
    {
        public AdapterCreatedEventArgs(TableAdapter adapter)
        {
            Adapter = adapter;
        }

        public TableAdapter Adapter { get; }
    }
}
