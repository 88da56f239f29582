using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MovieMaker.Translation
{
    /// <summary>
    /// Base of the view models: change notification, disposal, and on construction every property
    /// marked [Translation(key)], private setters included, set to the text of its key.
    /// </summary>
    public abstract class TranslationViewModel : INotifyPropertyChanged, IDisposable
    {
        protected TranslationViewModel()
        {
            foreach (var property in GetType().GetProperties())
            {
                var translation = property.GetCustomAttribute<TranslationAttribute>();
                if (translation != null)
                {
                    property.SetValue(this, LanguageExtend._T(translation.Key));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns false, and raises nothing, when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public virtual void Dispose(bool disposing)
        {
        }
    }
}
