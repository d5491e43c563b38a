using System;
using Microsoft.Win32;

namespace ToolsHelper.RegisterInfo
{
    public enum RegDomain
    {
        CurrentUser,
        LocalMachine
    }

    /// <summary>
    /// One registry key of a root (domain): whether it exists and its values.
    /// </summary>
    public class Register
    {
        private string _subKey;
        private RegDomain _domain;

        public Register(string subKey, RegDomain domain)
        {
            _subKey = subKey;
            _domain = domain;
        }

        private RegistryKey Root()
        {
            return _domain == RegDomain.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }

        public bool IsSubKeyExist()
        {
            try
            {
                using (RegistryKey key = Root().OpenSubKey(_subKey))
                {
                    return key != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The value of that name under the key; null when the key or value is not there.
        /// </summary>
        public object ReadRegeditKey(string name)
        {
            try
            {
                using (RegistryKey key = Root().OpenSubKey(_subKey))
                {
                    return key?.GetValue(name);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>True when the key holds a value of that name.</summary>
        public bool IsRegeditKeyExist(string name)
        {
            try
            {
                using (RegistryKey key = Root().OpenSubKey(_subKey))
                {
                    return key != null && Array.IndexOf(key.GetValueNames(), name) >= 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes the value of that name; returns whether it was deleted.</summary>
        public bool DeleteRegeditKey(string name)
        {
            try
            {
                using (RegistryKey key = Root().OpenSubKey(_subKey, true))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    key.DeleteValue(name, false);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
