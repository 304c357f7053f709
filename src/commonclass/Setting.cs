/*
 * Wraps one named entry of IsolatedStorageSettings.ApplicationSettings, reading it lazily and
 * caching the result in the instance.
 */
using System.IO.IsolatedStorage;

namespace mibeRio.commonClass
{
    public class Setting<T>
    {
        string name;
        T value;
        T defaultValue;
        bool hasValue;

        public Setting(string name, T defaultValue)
        {
            this.name = name;
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// The first get reads the stored entry. If the key is missing, defaultValue is used and
        /// also written back under name, so later reads find it. After that, hasValue skips the
        /// lookup until ForceRefresh is called.
        /// </summary>
        public T Value
        {
            get
            {
                if (!hasValue)
                {
                    if (!IsolatedStorageSettings.ApplicationSettings.TryGetValue<T>(name, out value))
                    {
                        value = defaultValue;
                        IsolatedStorageSettings.ApplicationSettings[name] = value;
                    }
                    hasValue = true;
                }

                return value;
            }
            set
            {
                // The setter updates the stored entry and the cached copy together, so the two
                // stay in step.
                IsolatedStorageSettings.ApplicationSettings[name] = value;
                this.value = value;
                this.hasValue = true;
            }
        }

        public T DefaultValue
        {
            get { return defaultValue; }
        }

        public void ForceRefresh()
        {
            this.hasValue = false;
        }

    }
}
