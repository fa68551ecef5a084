/*
 * Event argument types for Factory's static events, which Factory raises with a null sender.
 */
using System;
using Worm.Provider;

namespace Worm
{
    public sealed class DefaultProviderChangedEventArgs : EventArgs
    {
        public DefaultProviderChangedEventArgs(
            DbProvider oldProvider,
            DbProvider newProvider)
        {
            OldProvider = oldProvider;
            NewProvider = newProvider;
        }

        public DbProvider OldProvider { get; set; }
        public DbProvider NewProvider { get; set; }
    }

    public sealed class TickEventArgs : EventArgs
    {
        /// <summary>
        /// Starts at 1 and grows by one per tick; as an unchecked int it would wrap after
        /// int.MaxValue ticks.
        /// </summary>
        public int Counter { get; set; }
    }


    public sealed class TerminatingEventArgs : EventArgs
    {
        /// <summary>
        /// Gets and sets a value indicating whether to cancel terminating.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public sealed class TraceEventArgs : EventArgs
    {
        /// <summary>
        /// The Result passed to Factory.OnTrace.
        /// </summary>
        public readonly Result Result;

        public TraceEventArgs(Result result)
        {
            Result = result;
        }
    }

   
}
