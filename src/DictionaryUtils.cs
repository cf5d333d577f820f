using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class DictionaryUtils {

	public static void Increment<KeyType>(this Dictionary<KeyType, int> sourceDictionary, KeyType key, int incrementValue = 1) {
		if (sourceDictionary.ContainsKey(key)) {
			sourceDictionary[key] += incrementValue;
		}
		else {
			sourceDictionary[key] = incrementValue;
		}
	}

	/// <summary>
	/// decrementValue must be negative to reduce the count; an entry reaching zero or below is
	/// removed, and a missing key is left absent and returns false.
	/// </summary>
	public static bool Decrement<KeyType>(this Dictionary<KeyType, int> sourceDictionary, KeyType key, int decrementValue = -1) {
		bool decremented = false;
		if (sourceDictionary.ContainsKey(key)) {
			sourceDictionary[key] += decrementValue;
			decremented = true;
			if (sourceDictionary[key] <= 0) {
				sourceDictionary.Remove(key);
			}
		}
		return decremented;
	}

	public static void AddValue<KeyType>(this Dictionary<KeyType, float> sourceDictionary, KeyType key, float value) {
		if (sourceDictionary.ContainsKey(key)) {
			sourceDictionary[key] += value;
		}
		else {
			sourceDictionary[key] = value;
		}
	}

	public static void RemoveValue<KeyType>(this Dictionary<KeyType, float> sourceDictionary, KeyType key, float value) {
		if (sourceDictionary.ContainsKey(key)) {
			sourceDictionary[key] -= value;
		}
		else {
			// A missing key is stored as the negated amount so a later AddValue can balance it.
			sourceDictionary[key] = -value;
		}
	}

	/// <summary>
	/// Cannot tell a missing key from a stored default value.
	/// </summary>
	public static ValueType TryGetValue<KeyType, ValueType>(this IReadOnlyDictionary<KeyType, ValueType> sourceDictionary, KeyType key) {
		ValueType returnValue = default(ValueType);
		if (sourceDictionary.ContainsKey(key)) {
			returnValue = sourceDictionary[key];
		}
		return returnValue;
	}

    public static void Add<KeyType, ValueType>(this Dictionary<KeyType, List<ValueType>> sourceDictionary, KeyType key, ValueType value) {
        List<ValueType> mapToSet = null;
        if (sourceDictionary.ContainsKey(key)) {
            mapToSet = sourceDictionary[key];
        }
        else {
            mapToSet = new List<ValueType>();
            sourceDictionary[key] = mapToSet;
        }

        mapToSet?.Add(value);
    }

    /// <summary>
    /// Inserts and returns a new value when the key is missing, so a reference-type result can be
    /// filled in place.
    /// </summary>
    public static ValueType GuaranteeValue<KeyType, ValueType>(this Dictionary<KeyType, ValueType> sourceDictionary, KeyType key) where ValueType : new() {
        ValueType returnValue = default(ValueType);
        if (sourceDictionary.ContainsKey(key)) {
            returnValue = sourceDictionary[key];
        }
        else {
			returnValue = new ValueType();
            sourceDictionary[key] = returnValue;
        }
        return returnValue;
    }

	/// <summary>
	/// Tries to retrieve a value from the dictionary. Returns a boolean if the value was found.
	/// Softly handles the cast between the found value type and the target value type
	/// </summary>
	public static bool TryGetValueAs<T>(this IDictionary<string, object> source, string key, out T value) {
		value = default(T);

		if (source.TryGetValue(key, out object valueObject)) {
			if (valueObject is T tValueObject) {
				value = tValueObject;
				return true;
			}
			else {
				try {
					// Convert.ChangeType handles IConvertible values such as long to int; any
					// failure, including a null stored value for a value type, returns false.
					value = (T)Convert.ChangeType(valueObject, typeof(T));
					return true;
				}
				catch (Exception) {
					// Ignored
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Tries to retrieve a value from the dictionary. Returns a boolean if the value was found.
    /// Softly handles the cast between the found value type and the target value type
    /// </summary>
    public static bool TryGetValueAs<T, K>(this IDictionary<K, object> source, K key, out T value) {
        value = default(T);

        if (source.TryGetValue(key, out object valueObject)) {
            if (valueObject is T tValueObject) {
                value = tValueObject;
                return true;
            }
            else {
                try {
                    value = (T)Convert.ChangeType(valueObject, typeof(T));
                    return true;
                }
                catch (Exception) {
                    // Ignored
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Retrieves a value from the dictionary, returning the default if none is found
    /// and throwing an exception if the found value cannot be cast to the target type
    /// </summary>
    public static T GetValueAs<T, K>(this IDictionary<K, object> source, K key) {
        T value = default(T);

        if (source.TryGetValue(key, out object valueObject)) {
            // A stored null yields default(T) without an error.
            if (valueObject != null) {
                if (valueObject is T tValueObject) {
                    value = tValueObject;
                }
                else {
                    try {
                        value = (T)Convert.ChangeType(valueObject, typeof(T));
                    }
                    catch (InvalidCastException) {
                        InvalidCastException unboxingException = new InvalidCastException(string.Format("Unable to cast from [{0}] to [{1}]", valueObject.GetType().Name, typeof(T).Name));
                        Debug.LogException(unboxingException);
                        throw unboxingException;
                    }
                    catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        return value;
    }
}
