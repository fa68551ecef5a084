/*
 * Provider event delegates; unlike the void changed handler, the changing one returns a
 * DbProvider.
 */
using Worm.Provider;

namespace Worm;

public delegate void ProviderChangedEventHandler(TableAdapter sender, ProviderChangedEventArgs e);
public delegate DbProvider ProviderChangingEventHandler(TableAdapter sender, ProviderChangingEventArgs e);
