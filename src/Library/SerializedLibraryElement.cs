/*
 * Base for library elements that serialize to JSON as nothing but their id string. Reading JSON
 * doesn't build a new element; the id is looked up in the singleton library for the element type,
 * so that library must already hold the element when loading happens.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Library
{
    public abstract class SerializedLibraryElement<LibraryElementType> : ILibraryElement<string>, IJsonSerializable
        where LibraryElementType : class, ILibraryElement<string>
    {
        public readonly string m_Id;

        public abstract bool Validate();

        public SerializedLibraryElement(string id)
        {
            m_Id = id;
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public JToken ToJson()
        {
            return m_Id;
        }

        /// <summary>
        /// Note: Skip construction, and then just link the reference class afterwards
        /// </summary>
        public static LibraryElementType FromJson(JToken data)
        {
            LibraryElementType reference = null;

            string id = data.ToString();

            // An empty or null id yields null silently; only a non-empty id that the library
            // doesn't know logs an error.
            if(!StringUtils.IsNullOrEmpty(id))
            {
                reference = SingletonMonoBehaviour<Library<string, LibraryElementType>>.Instance.GetLibraryElement(id);

                if(reference == null)
                {
                    Debug.LogErrorFormat("{0}: Unable to load [{1}] from json", typeof(LibraryElementType).ToString(), id);
                }
            }

            return reference;
        }
    }
}
