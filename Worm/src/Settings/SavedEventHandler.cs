/*
 * Delegate for the Saved event that TextSettings raises after writing.
 */
using System;

namespace Worm.Settings
{
    public delegate void SavedEventHandler(object sender, EventArgs e);
}
