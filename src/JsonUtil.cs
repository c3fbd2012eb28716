/*
 * Thin wrappers over Newtonsoft.Json. Objects and string-keyed dictionaries become JSON text, and
 * JSON object text is read back into a Dictionary with the requested key and value types.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorneMex
{
    public static class JsonUtil
    {
        public static string ObjectToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
        public static string DictionaryToJsonString(Dictionary<string, object> dic)
        {
            return JsonConvert.SerializeObject(dic);
        }
        public static Dictionary<TKey, TValue> JsonStringToDictionary<TKey, TValue>(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(json);
        }
    }
}
