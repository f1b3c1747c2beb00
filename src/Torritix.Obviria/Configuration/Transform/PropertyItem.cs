/*
 * Holds one imported property: its name, whether it was marked default, and a value that is either
 * set once or built up from list entries. IsValid becomes true on the first SetValue or AddValue,
 * even when the value is null.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.Configuration.Transform
{
    internal sealed class PropertyItem : ImportItem
    {
        public string  Name { get; private set; }
        public object  Value 
        { 
            get 
            { 
                // A list collected by AddValue is returned as a new object array on each read;
                // AddValue("a") then AddValue("b") gives {"a", "b"}.
                return _Value is List<object> ? (_Value as List<object>).ToArray() : _Value; 
            } 
        }
        public bool    IsDefault { get; private set; }
        
        public override bool IsValid
        {
            get { return _IsValueSet; }
        }

        public PropertyItem(string name, string defaultAttribute)
        {
            Name = name;
            // Any non-blank Default attribute counts; its text is not checked.
            IsDefault = !string.IsNullOrWhiteSpace(defaultAttribute);
        }

        public void SetValue(object value)
        {
            _Value = value;
            _IsValueSet = true;
        }

        public void AddValue(object value)
        {
            // A value set earlier by SetValue that is not a list is discarded when the first list
            // entry arrives.
            if (!(_Value is List<object>))
            {
                _Value = new List<object>();
            }

            (_Value as List <object>).Add(value);
            _IsValueSet = true;
        }

        private bool _IsValueSet = false;
        private object _Value = null;
    }
}
