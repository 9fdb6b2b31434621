/*
 * Handler signature for a settings-saved event, with a sender and plain EventArgs.
 */
using System;

namespace VideoDownloader.Settings
{
    public delegate void SettingsSavedEventHandler(object sender, EventArgs e);
}
