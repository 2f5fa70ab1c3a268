/*
 * Attribute carrying an optional override name and description for a command; either stays null
 * when omitted, and both are read-only after construction.
 */
using System;

namespace ALVETRO.DevTools.CommandLine
{
    public class CommandAttribute : Attribute
    {
        private string _overrideName;
        private string _description;
        public string OverrideName => _overrideName;
        public string Description => _description;
        public CommandAttribute(string overrideName = null, string description = null)
        {
            _overrideName = overrideName;
            _description = description;
        }
    }
}
