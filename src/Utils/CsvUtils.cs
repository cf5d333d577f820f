/*
 * Fills objects from CSV-style text in which each line is a key followed by values. ParseText
 * splits the text into lines and cells, finds a destination field named by the key through
 * reflection, and converts the value cells to that field's type. Keys that match no field go to an
 * optional caller callback, and lines nobody handles are logged. Conversion covers bool, int,
 * float and string values and collections, string-keyed dictionaries in either direction, enums,
 * and types with a public static ParseCsv(string), plus lists of the last two.
 */
using Assets.Code.Utils.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Assets.Code.Utils
{

    public static class CsvUtils
    {

        public const int KEY_INDEX = 0;
        public const int VALUE_START_INDEX = 1;
        /// <summary>
        /// Name of the public static method a type provides to convert one cell, as CustomEnum
        /// does.
        /// </summary>
        public const string PARSE_TYPE_FUNCTION_NAME = "ParseCsv";
        // Keys of a definition's id, tags and chance lines, named as the definition fields they fill.
        public const string KEY_ID = "m_Id";
        public const string KEY_TAGS = "m_Tags";
        public const string KEY_CHANCE = "m_Chance";
        /// <summary>
        /// Returns true when the line was handled; false makes ParseTextInternal log an error for
        /// the key.
        /// </summary>
        public delegate bool ParseLineDelegate(string key, string[] cells);

        /// <summary>
        /// Each line is read as key,value[,value...]; when parseMembers is set a field on the
        /// destination whose name matches the key is filled first, and nonMemberParseLine is only
        /// asked when no field matched. With ignoreKeyCase the field name is matched ignoring case
        /// and nonMemberParseLine gets the key in lower case.
        /// </summary>
        public static void ParseText(string parseSource, string parseId, object parseDestinationObject, bool parseMembers = true, ParseLineDelegate nonMemberParseLine = null, bool ignoreKeyCase = false)
        {
            ParseTextInternal(parseSource, parseId, parseDestinationObject, (string key, string[] cells) =>
            {
                bool hasParsed = false;
                if (parseMembers)
                {
                    // Field lookup includes private instance fields and, unless ignoreKeyCase is
                    // set, is case-sensitive, so the key must match the field name exactly.
                    BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    if (ignoreKeyCase)
                    {
                        fieldFlags |= BindingFlags.IgnoreCase;
                    }
                    // GetField sees only fields, not properties. Once a field matches, the line
                    // counts as handled even if its type has no converter; that case is logged by
                    // SetValueFromCsvCells instead.
                    FieldInfo field = parseDestinationObject.GetType().GetField(key, fieldFlags);
                    if (field != null)
                    {
                        field.SetValueFromCsvCells(parseId, parseDestinationObject, cells);
                        hasParsed = true;
                    }
                }
                if (!hasParsed && nonMemberParseLine != null)
                {
                    hasParsed = nonMemberParseLine(ignoreKeyCase ? key.ToLowerInvariant() : key, cells);
                }
                return hasParsed;
            });
        }

        private static void ParseTextInternal(string parseSource, string parseId, object parseDestinationObject, ParseLineDelegate parseLine)
        {
            string[] lines = parseSource.SplitLines();
            int lineLength = lines.Length;

            for (int i = 0; i < lineLength; ++i)
            {
                // Empty entries are dropped and nothing is trimmed or unquoted, so 'm_A,,5' reads
                // as 'm_A,5', ' 5' keeps its space, and a value cannot contain a comma.
                string[] cells = lines[i].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines holding only a key are skipped without a message.
                if (cells.Length > 1)
                {
                    string key = cells[KEY_INDEX];
                    if (!parseLine(cells[KEY_INDEX], cells))
                    {
                        Debug.LogErrorFormat("CSV: {0} member does not exist in {1} [{2}] or parsed locally", key, parseDestinationObject.GetType(), parseId);
                    }
                }
            }
        }

        private static void SetValueFromCsvCells(this FieldInfo fieldInfo, string parseId, object destinationObject, string[] cells)
        {
            object fieldValueObject = ParseTextIntoObject(parseId, fieldInfo.Name, fieldInfo.FieldType, destinationObject.GetType(), cells);

            // Null means no converter produced a value, and the field keeps its previous value.
            if (fieldValueObject != null)
            {
                fieldInfo.SetValue(destinationObject, fieldValueObject);
            }
            else
            {
                Debug.LogErrorFormat("CSV: ({0}) {1} unhandeled field type {2} in object {3}", parseId, fieldInfo.Name, fieldInfo.FieldType, destinationObject.GetType());
            }
        }

        /// <summary>
        /// Tries each converter in a fixed order; every step first checks that
        /// returnCellsValueObject is still null, so the first converter to produce a value wins and
        /// later ones do nothing.
        /// </summary>
        private static object ParseTextIntoObject(string parseId, string name, Type type, Type destinationObjectType, string[] cells)
        {
            object returnCellsValueObject = null;
            // Handles a field of exactly PrimitiveDataType, a concrete type implementing
            // ICollection of it, or IReadOnlyList of it.
            void ParsePrimitive<PrimitiveDataType>(Func<string, PrimitiveDataType> convertFromString)
            {
                void TryParseCollection(ICollection<PrimitiveDataType> collection)
                {
                    if (collection != null)
                    {
                        int collectionLength = cells.Length;
                        for (int c = VALUE_START_INDEX; c < collectionLength; ++c)
                        {
                            PrimitiveDataType value = convertFromString(cells[c]);
                            collection.Add(value);
                        }
                        returnCellsValueObject = collection;
                    }
                    else
                    {
                        Debug.LogErrorFormat("CSV: ({0}) {1} null collection field value {2} in object {3}", parseId, name, type, destinationObjectType);
                    }
                }

                if (returnCellsValueObject == null && type == typeof(PrimitiveDataType))
                {
                    // Only the first value cell is used: 'm_Count,5,9' sets 5 and ignores 9.
                    returnCellsValueObject = convertFromString(cells[VALUE_START_INDEX]);
                }
                if (returnCellsValueObject == null && type.GetDoesImplementInterface(typeof(ICollection<PrimitiveDataType>)))
                {
                    // A new collection is created with the type's parameterless constructor and
                    // filled from every value cell, replacing rather than extending what the field
                    // held.
                    TryParseCollection(Activator.CreateInstance(type) as ICollection<PrimitiveDataType>);
                }
                if (returnCellsValueObject == null && type == typeof(IReadOnlyList<PrimitiveDataType>))
                {
                    TryParseCollection(new List<PrimitiveDataType>());
                }
            }

            void ParseLookup<KeyPrimitiveDataType, ValuePrimitiveDataType>(Func<string, KeyPrimitiveDataType> keyConvertFromString, Func<string, ValuePrimitiveDataType> valueConvertFromString, bool doReverse)
            {
                void TryParseDictionary(IDictionary<KeyPrimitiveDataType, ValuePrimitiveDataType> dictionary)
                {
                    if (dictionary != null)
                    {
                        int collectionLength = cells.Length;
                        // Cells after the key are read as key, value pairs: 'm_Map,a,1,b,2' gives
                        // a to 1 and b to 2, and an unpaired last cell is ignored.
                        for (int c = VALUE_START_INDEX; c < (collectionLength - 1); c+=2)
                        {
                            KeyPrimitiveDataType keyValue = keyConvertFromString(cells[c]);
                            ValuePrimitiveDataType valueValue = valueConvertFromString(cells[c + 1]);
                            // With a Dictionary, a key repeated within the line makes Add throw,
                            // and the exception propagates out of ParseText.
                            dictionary.Add(keyValue, valueValue);
                        }
                        returnCellsValueObject = dictionary;
                    }
                    else
                    {
                        Debug.LogErrorFormat("CSV: ({0}) {1} null dictionary field value {2} in object {3}", parseId, name, type, destinationObjectType);
                    }
                }

                if (returnCellsValueObject == null && type.GetDoesImplementInterface(typeof(IDictionary<KeyPrimitiveDataType,ValuePrimitiveDataType>)))
                {
                    TryParseDictionary(Activator.CreateInstance(type) as IDictionary<KeyPrimitiveDataType, ValuePrimitiveDataType>);
                }
                if (returnCellsValueObject == null && type.GetDoesImplementInterface(typeof(IReadOnlyDictionary<KeyPrimitiveDataType, ValuePrimitiveDataType>)))
                {
                    TryParseDictionary(new Dictionary<KeyPrimitiveDataType, ValuePrimitiveDataType>());
                }
                // Retries with the key and value converters swapped, so bool-, int- and
                // float-keyed dictionaries with string values are also handled; the swapped call
                // passes doReverse false so it does not recurse again.
                if (returnCellsValueObject == null && doReverse)
                {
                    ParseLookup<ValuePrimitiveDataType, KeyPrimitiveDataType>(valueConvertFromString, keyConvertFromString, doReverse: false);
                }
            }

            // Field types outside these four and their dictionaries are left for the enum,
            // ParseCsv and list steps below.
            ParsePrimitive<bool>(StringUtils.ToBoolOrDefault);
            ParsePrimitive<int>(StringUtils.ToIntOrDefault);
            ParsePrimitive<float>(StringUtils.ToFloatOrDefault);
            ParsePrimitive<string>(StringUtils.ToString);
            
            ParseLookup<string, bool>(StringUtils.ToString, StringUtils.ToBoolOrDefault, doReverse: true);
            ParseLookup<string, int>(StringUtils.ToString, StringUtils.ToIntOrDefault, doReverse: true);
            ParseLookup<string, float>(StringUtils.ToString, StringUtils.ToFloatOrDefault, doReverse: true);
            ParseLookup<string, string>(StringUtils.ToString, StringUtils.ToString, doReverse: true);

            if (returnCellsValueObject == null)
            {
                // Covers enum fields and types with a static ParseCsv, using the first value cell;
                // any other type gives null here.
                returnCellsValueObject = TryParseTypeToReturnCellsValueObject(type, cells[VALUE_START_INDEX], parseId, name, type);
            }

            // For List or IReadOnlyList of an enum or ParseCsv type, each value cell is converted
            // on its own and cells that give null are left out, so 'm_Kinds,Fire,Bogus,Ice' for an
            // enum list yields Fire and Ice and logs Bogus.
            if (returnCellsValueObject == null && type.IsGenericType)
            {
                Type genericType = type.GetGenericArguments()[0];
                Type tryListType = typeof(List<>).MakeGenericType(new Type[] { genericType });
                Type tryIReadOnlyListType = typeof(IReadOnlyList<>).MakeGenericType(new Type[] { genericType });

                if (returnCellsValueObject == null && (type == tryListType || type == tryIReadOnlyListType))
                {
                    object newList = Activator.CreateInstance(tryListType);
                    if (newList != null)
                    {
                        // Add is called through reflection because the element type is known only
                        // at run time.
                        MethodInfo add = tryListType.GetMethod("Add");
                        if (add != null)
                        {
                            string[] tryCells = cells;
                            int collectionLength = tryCells.Length;
                            for (int c = VALUE_START_INDEX; c < collectionLength; ++c)
                            {
                                object instanceObject = TryParseTypeToReturnCellsValueObject(genericType, tryCells[c], parseId, name, type);
                                if (instanceObject != null)
                                {
                                    add.Invoke(newList, new object[] { instanceObject });
                                }
                            }

                            // A List of the element type is assignable to both List and
                            // IReadOnlyList of it, so this check passes for either field type.
                            if (type.IsAssignableFrom(tryListType))
                            {
                                returnCellsValueObject = newList;
                            }
                        }
                    }
                }
            }

            return returnCellsValueObject;
        }

        /// <summary>
        /// Always replaces destinationList with a new list, even when no cell was added.
        /// </summary>
        public static bool ParseTextIntoList<PrimitiveDataType>(string[] cells, Func<string, PrimitiveDataType> convertFromString, ref IReadOnlyList<PrimitiveDataType> destinationList)
        {
            List<PrimitiveDataType> tryList = new List<PrimitiveDataType>();
            bool good = ParseTextIntoList(cells, convertFromString, tryList);

            destinationList = tryList;

            return good;
        }

        /// <summary>
        /// Converts cells strings to a list
        /// Starts at cell list index 1 (to skip Cells[0] which is the key string)
        /// Returns true if atleast 1 item was parsed and successful
        /// </summary>
        public static bool ParseTextIntoList<PrimitiveDataType>(string[] cells, Func<string, PrimitiveDataType> convertFromString, List<PrimitiveDataType> destinationList)
        {
            // good becomes true once any value cell has been added, whatever the converter
            // returned for it; a null destinationList gives false.
            bool good = false;
            if (destinationList != null)
            {
                int lineLength = cells.Length;
                for (int i = VALUE_START_INDEX; i < lineLength; ++i)
                {
                    PrimitiveDataType parsedItem = convertFromString(cells[i]);
                    destinationList.Add(parsedItem);
                    good = true;
                }
            }

            return good;
        }

        /// <summary>
        /// Only types where ParseCsv was found are stored, so a type without one repeats the
        /// reflection lookup on every call.
        /// </summary>
        public static ConcurrentDictionary<Type, MethodInfo> s_ParseTypeMethodInfos = new ConcurrentDictionary<Type, MethodInfo>();

        /// <summary>
        /// parseType is the type to produce from csvString; name and type are used only in error
        /// messages.
        /// </summary>
        private static object TryParseTypeToReturnCellsValueObject(Type parseType, string csvString, string parseId, string name, Type type)
        {
            object returnCellsValueObject = null;
            if (parseType.IsEnum)
            {
                try
                {
                    // This overload is case-sensitive, unlike EnumUtils.ToEnum, and also accepts
                    // numeric strings such as '2'.
                    returnCellsValueObject = Enum.Parse(parseType, csvString);
                }
                catch (Exception)
                {
                    Debug.LogErrorFormat("CSV: ({0}) {1} null collection field value {2} has invalid enum {3}", parseId, name, type, csvString);
                }
            }
            else 
            {
                // The DictionaryUtils extension returns null for a type that is not cached yet.
                MethodInfo function = s_ParseTypeMethodInfos.TryGetValue(parseType);
                if (function == null)
                {
                    // FlattenHierarchy also finds a public static ParseCsv declared on a base
                    // class, which is how CustomEnum subclasses resolve theirs.
                    function = parseType.GetMethod(PARSE_TYPE_FUNCTION_NAME,
                        BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    if (function != null) {
                        s_ParseTypeMethodInfos[parseType] = function; 
                    }
                }
                if (function != null)
                {
                    returnCellsValueObject = function.Invoke(null, new object[] { csvString });
                    // A ParseCsv that returns null, such as CustomEnum.ParseCsv for an unknown
                    // name, is logged and gives null.
                    if (returnCellsValueObject == null)
                    {
                        Debug.LogErrorFormat("CSV: ({0}) {1} null collection field value {2} has invalid type {3}", parseId, name, type, csvString);
                    }
                }
            }
            return returnCellsValueObject;
        }
    }
}
