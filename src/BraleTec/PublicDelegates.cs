/*
 * Severity levels, numbered from 1 so a default of 0 names none, and delegates for error and
 * message events.
 */
using System;

namespace BraleTec
{
    public enum NotificationType
    {
        Warning = 1,
        Error = 2,
        Information = 3
    }
    public delegate void ErrorEventHandler(object sender, Exception ex);
    public delegate void MessageEventHandler(object sender, string msg);
}
