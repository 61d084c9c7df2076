/*
 * Wraps Newtonsoft.Json serialization and deserialization so that every call shares one list of
 * custom JsonConverters. A converter only takes effect for calls made after AddConverter has added
 * it, which is why ScriptConverter registers its VersionConverter in its constructor. The generic
 * and Type overloads deserialize into a known type, and ScriptPopulateObject fills an existing
 * instance instead of creating one.
 */
using Newtonsoft.Json;
using System;

namespace Elretra.Pcmover.ScriptApi
{
    public class ScriptObjectConverter
    {
        private JsonConverter[] _converterArray = new JsonConverter[0];

        public void AddConverter(JsonConverter converter)
        {
            // Each call grows the array by one, copying the existing entries; the same converter
            // added twice is kept twice.
            var size = _converterArray.Length;
            Array.Resize<JsonConverter>(ref _converterArray, size + 1);
            _converterArray[size] = converter;
        }

        public virtual T ScriptToObject<T>(string scriptResult) where T : class
        {
            return JsonConvert.DeserializeObject<T>(scriptResult, _converterArray);
        }

        /// <summary>
        /// With no target type, JSON objects come back as JObject and arrays as JArray.
        /// </summary>
        public virtual object ScriptToObject(string scriptResult)
        {
            var settings = new JsonSerializerSettings
            {
                Converters = _converterArray
            };
            return JsonConvert.DeserializeObject(scriptResult, settings);
        }

        public virtual object ScriptToObject(string scriptResult, Type type)
        {
            return JsonConvert.DeserializeObject(scriptResult, type, _converterArray);
        }

        /// <summary>
        /// Overwrites the members of o that appear in json and leaves the others unchanged.
        /// </summary>
        public virtual void ScriptPopulateObject(string json, object o)
        {
            var settings = new JsonSerializerSettings
            {
                Converters = _converterArray
            };
            JsonConvert.PopulateObject(json, o, settings);
        }

        public virtual string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj, _converterArray);
        }
    }
}
