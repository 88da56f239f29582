using Newtonsoft.Json;

namespace MovieMaker.Common.Utls
{
    public static class CloneUtl
    {
        /// <summary>
        /// A copy that shares no object with the source, made through JSON; null stays null.
        /// </summary>
        public static T DeepClone<T>(T source)
        {
            return source == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        public static T DeepCopy<T>(this T source)
        {
            return DeepClone(source);
        }
    }
}
