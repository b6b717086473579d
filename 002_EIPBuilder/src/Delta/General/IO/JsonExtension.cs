using Newtonsoft.Json;

namespace Delta.General.IO
{
    /// <summary>
    /// JSON text of settings objects. Types may keep their default constructor private, and
    /// getter-only object properties are filled in place.
    /// </summary>
    public static class JsonExtension
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings()
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Formatting = Formatting.Indented
        };

        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
