/*
 * Thin Newtonsoft.Json wrappers using default settings: ToJson is an extension for any object, and
 * FromJson parses to a given type.
 */
using Newtonsoft.Json;

namespace NorbeNor
{
    public static class Utility
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
