/*
 * Caches one XmlSerializer per type, so repeated Get calls reuse the same instance.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace Elretra.Tools.Helpers
{
    public static class XmlSerializerHelper
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> XmlSerializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static XmlSerializer Get<T>()
        {
            // Under a race GetOrAdd may build the serializer more than once, but only one instance
            // is stored and returned.
            return XmlSerializers.GetOrAdd(typeof(T), _ => XmlSerializer.FromTypes(new[] { typeof(T) })[0]);
        }

    }
}
