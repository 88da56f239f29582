using System;

namespace MovieMaker.Translation
{
    /// <summary>
    /// Marks a view model property that shows the text of a strings-file key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TranslationAttribute : Attribute
    {
        public TranslationAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
