// Stand-in for the host application's settings service: values kept per section and key in memory.
using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
    public interface ISettings
    {
        T ReadObjectBin<T>(string section, string key, T defaultValue);
        void WriteObjectBin(string section, string key, object value);
        bool ReadSettingBool(string section, string key, bool defaultValue);
        int ReadSettingInt(string section, string key, int defaultValue);
        string ReadSettingString(string section, string key, string defaultValue);
        void WriteSettingBool(string section, string key, bool value);
        void WriteSettingInt(string section, string key, int value);
        void WriteSettingString(string section, string key, string value);
    }
}
