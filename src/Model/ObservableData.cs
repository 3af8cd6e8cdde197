/*
 * Wraps a string-keyed dictionary of values and raises ValueChangedEvent whenever Set stores a
 * value, passing the key with the old and new values. Get reads a value back as a requested type,
 * with a fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using IXBERO.Storage;

namespace MELROREN.Model
{
	public abstract class ObservableData : IObservableData
    {
        private Dictionary<string, object> _data;
        public event ValueChangedEventHandler ValueChangedEvent;
		
		public ObservableData() : this(new Dictionary<string, object>())
		{
			
		}

        public ObservableData(Dictionary<string, object> data)
        {
            // Keeps the caller's dictionary itself, so changes made through Set are visible to
            // whoever passed it in.
            _data = data;
        }

        protected void FireValueChangedEvent(string key, object oldValue, object newValue)
        {
            if (ValueChangedEvent != null)
            {
                ValueChangedEvent(key, oldValue, newValue);
            }
        }

        public void Set<TField>(string field, TField value)
        {
			if (Storage.VerifyType(value))
			{
				object oldValue;
				if (_data.ContainsKey(field))
				{
					oldValue = _data[field];
				}
				else
				{
					// A key not yet stored reports the type's default as the old value, for
					// example 0 for int.
					oldValue = default(TField);
				}

				_data[field] = value;
				// Fires even when the new value equals the old one.
				FireValueChangedEvent(field, oldValue, value);
			}
			else
			{
				Debug.LogError("Invalid type for storage " + typeof(TField));
			}
        }

        public TField Get<TField>(string field, TField defaultValue)
        {
            if (_data.ContainsKey(field))
            { 
				object value = _data[field];
				// The runtime type must match exactly: an int stored under a key read as long
				// fails this test, logs an error and returns defaultValue.
				if (value is TField)
				{
					return (TField)value;
				}
				else
				{
					if (value != null)
					{
						Debug.LogError(string.Format("Trying to get value at key: \"{0}\" as type {1} but found type {2}", field, typeof(TField).ToString(), value.GetType().ToString()));
					} 
					else 
					{
						Debug.LogError(string.Format("Trying to get value at key: \"{0}\" as type {1} but found null", field, typeof(TField).ToString()));
					}
					return defaultValue;
				}
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
