/*
 * Exception subclass passing its message to the base Exception and carrying one extra boolean.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Media;

namespace CysaLix.Installer
{
    public class UserError : Exception
    {
        public bool LauncherHelp;
        public UserError(string m, bool help = false) : base(m) { LauncherHelp = help; }
    }
}
