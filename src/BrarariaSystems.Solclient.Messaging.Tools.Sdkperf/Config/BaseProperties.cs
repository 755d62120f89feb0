using System;
using System.Collections.Generic;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Config
{
    /// <summary>
    /// Base of the settings classes: a store of values by key, and a copy that a running thread
    /// can keep while the original changes.
    /// </summary>
    [Serializable]
    public class BaseProperties : ICloneable
    {
        private Dictionary<string, object> m_properties = new Dictionary<string, object>();

        /// <summary>
        /// Returns null for a key that was never set, so unset string settings read as null.
        /// </summary>
        protected object GetPropertyValue(string key)
        {
            m_properties.TryGetValue(key, out object value);
            return value;
        }

        protected void SetPropertyValue(string key, object value)
        {
            m_properties[key] = value;
        }

        /// <summary>
        /// Copies the fields and the store, so setting a value on either object leaves the other
        /// as it was. Array values are shared, as callers replace lists rather than edit them.
        /// </summary>
        public object Clone()
        {
            BaseProperties copy = (BaseProperties)MemberwiseClone();
            copy.m_properties = new Dictionary<string, object>(m_properties);
            return copy;
        }
    }
}
