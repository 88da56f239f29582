using MovieMaker.Config.ITF;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace MovieMaker.Config
{
    /// <summary>
    /// Keeps the settings in a JSON file in the user's application data, written on every Set.
    /// </summary>
    public class UserConfig : IUserConfig
    {
        private readonly string _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MovieMaker", "UserConfig.json");
        private readonly JObject _settings;

        public UserConfig()
        {
            _settings = File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject();
        }

        public T Get<T>(string key)
        {
            var value = _settings[key];
            return value == null ? default : value.ToObject<T>();
        }

        public void Set(string key, object value)
        {
            _settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, _settings.ToString());
        }
    }
}
