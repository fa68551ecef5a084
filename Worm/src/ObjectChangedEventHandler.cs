/*
 * Delegate signatures for TableAdapter events about an object changing or having changed.
 */
namespace Worm;

public delegate void ObjectChangedEventHandler(TableAdapter sender, ObjectChangedEventArgs e);
public delegate void ObjectChangingEventHandler(TableAdapter sender, ObjectChangingEventArgs e);
