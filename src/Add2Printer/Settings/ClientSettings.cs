/*
 * Keeps client options as values under one HKEY_LOCAL_MACHINE key, each named after the property
 * that reads or writes it. Property accessors call get or set without a key, so CallerMemberName
 * supplies the property name. Booleans are stored as 1 or 0 and read back as true for any nonzero
 * value. A read that fails for any reason returns the type's default.
 */
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace Add2Printer.Settings
{
    internal class ClientSettings
    {
        /// <summary>
        /// Opens or creates the key on every write, so writing needs rights to HKEY_LOCAL_MACHINE.
        /// A bool is stored as the int 1 or 0, which get relies on when it casts the value back to
        /// int.
        /// </summary>
        private  void set(object value, [CallerMemberName]string key = "")
        {
            using (RegistryKey settings = Registry.LocalMachine.CreateSubKey("Software\\\\Add2PaperClient"))
            {
                if (value is bool)
                {
                    settings.SetValue(key, (bool)value ? 1 : 0);
                }
                else
                {
                    settings.SetValue(key, value);
                }
            }
        }

        /// <summary>
        /// A missing key or value lands in the catch and gives false or 0 for bool and int
        /// properties. A string property instead gets null without an exception.
        /// </summary>
        private T get<T>([CallerMemberName]string key = "")
        {
            try
            {
                using (RegistryKey settings = Registry.LocalMachine.OpenSubKey("Software\\\\Add2PaperClient"))
                {
                    if (typeof(T) == typeof(bool))
                    {
                        return (T)(dynamic)((int)settings.GetValue(key) != 0);
                    }
                    else
                    {
                        return (T)settings.GetValue(key);
                    }
                }
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Holds no state of its own, so every read goes back to the registry.
        /// </summary>
        public static readonly ClientSettings Default = new ClientSettings();

        public string ClientID
        {
            get
            {
                return get<string>();
            }
            set
            {
                set(value);
            }
        }

        public bool Shortcut
        {
            get
            {
                return get<bool>();
            }
            set
            {
                set(value);
            }
        }

        public bool Wallpaper
        {
            get
            {
                return get<bool>();
            }
            set
            {
                set(value);
            }
        }

        public string LastDeployedVersion
        {
            get
            {
                return get<string>();
            }
            set
            {
                set(value);
            }
        }

        public string LastInstalledVersion
        {
            get
            {
                return get<string>();
            }
            set
            {
                set(value);
            }
        }

        public bool Delayed
        {
            get
            {
                return get<bool>();
            }
            set
            {
                set(value);
            }
        }

        public string SpoolServerIp
        {
            get
            {
                return get<string>();
            }
            set
            {
                set(value);
            }
        }
        public int SpoolServerPort
        {
            get
            {
                return get<int>();
            }
            set
            {
                set(value);
            }
        }
    }
}
