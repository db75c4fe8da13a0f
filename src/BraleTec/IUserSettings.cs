/*
 * Combines string key-value settings, app version queries and a text protocol log, whose entries
 * WcfCallHelper writes on every failed service call.
 */
using BraleTec;
using System;

namespace BraleTec
{
    public interface IUserSettings
    {
        void Init();
        void SetSettings(string Key, string Value);
        string GetSettings(string Key);
        void ClearSettings();

        string GetVersion();
        string GetVersionBuild();

        void WriteProtocol(string Entry);
        void WriteProtocol(Exception ex);
        string GetProtocol();
        string GetProtocolFileName();
        void ClearProtocol();
    }
}
