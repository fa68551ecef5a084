/*
 * Delegate signatures taking an object sender and their own argument type, for termination, tick,
 * trace, default provider change and adapter creation.
 */
namespace Worm;

public delegate void TerminatingEventHandler(object sender, TerminatingEventArgs e);

public delegate void TickEventHandler(object sender, TickEventArgs e);

public delegate void TraceEventHandler(object sender, TraceEventArgs e);

public delegate void DefaultProviderChangedEventHandler(object sender, DefaultProviderChangedEventArgs e);

public delegate void AdapterCreatedEventHandler(object sender, AdapterCreatedEventArgs e);
