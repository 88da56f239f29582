using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace MovieMaker.Translation
{
    /// <summary>
    /// The English texts of the strings file shipped in this assembly.
    /// </summary>
    public static class LanguageExtend
    {
        private static readonly Lazy<Dictionary<string, string>> Strings = new Lazy<Dictionary<string, string>>(() =>
        {
            using (var stream = typeof(LanguageExtend).Assembly.GetManifestResourceStream("MovieMaker.Translation.Strings.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        });

        /// <summary>
        /// An unknown key returns the key itself.
        /// </summary>
        public static string _T(string key)
        {
            return Strings.Value.TryGetValue(key, out var text) ? text : key;
        }
    }
}
