/*
 * Collects messages in order; Message joins them by line and is empty when none were added.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncConnectionLog
    {
        private readonly List<string> messages = new List<string>();

        public string Message => string.Join(Environment.NewLine, messages);

        public void AddMessage(string message) => messages.Add(message);
    }
}
