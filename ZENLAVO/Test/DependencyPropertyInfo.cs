/*
 * Wraps one named entry of a ResourceDictionary so a UI can edit it. Setting Value converts the
 * input to the type of the current value, raises PropertyChanged under the entry's name and writes
 * the converted result back into the same dictionary under that name.
 */
namespace ZENLAVO.Test
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Collection of properties that is controlled by dependency properties.
    /// </summary>
    public class DependencyPropertyInfo : INotifyPropertyChanged
    {
        private string _name;
        private object _value;
        private ResourceDictionary _model;

        public DependencyPropertyInfo(string name, object value, ResourceDictionary model)
        {
            this._value = value;
            this._name = name;
            this._model = model;
        }

        public DependencyPropertyInfo(string name, string value, ResourceDictionary model)
        {
            this._value = value;
            this._model = model;
            this._name = name;
        }

        public Type PropertyType
        {
            get
            {
                // This reads the stored value each time, so a null value throws here, and the type
                // is whatever the setter last stored.
                return this._value.GetType();
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }

            set
            {
                // Conversion uses the type held before this assignment. For example, with a Color
                // entry the text "#FF00FF00" is parsed into a Color before it is stored.
                this._value = this.Converter(this.PropertyType, value);
                this.RaisePropertyChanged(this._name);
                // This reads back through the getter, so the dictionary gets the converted value
                // rather than the raw input.
                this._model[this._name] = this.Value;
            }
        }

        private object Converter(Type t, object value)
        {
            try
            {
                // A non-string input or unparsable text lands in the catch, which returns a fixed
                // fallback brush instead of throwing.
                if (t == typeof(SolidColorBrush))
                {
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)value));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace.ToString());
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF010101"));
            }

            try
            {
                if (t == typeof(Color))
                {
                    return (Color)ColorConverter.ConvertFromString((string)value);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace.ToString());
                return (Color)ColorConverter.ConvertFromString("#FF010102");
            }

            // Unlike the color cases, this has no catch, so a non-string input or non-numeric text
            // throws to whoever set Value.
            if (t == typeof(Int32))
            {
                return Convert.ToInt32((string)value);
            }

            return value;
        }

        #region Bindings
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Use this from the UI or we will lose our backing storage
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
