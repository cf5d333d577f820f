using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    /// <summary>
    /// Marks static fields or methods to be touched at startup so their static setup runs early.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class StaticInitializerAttribute : Attribute
    {
        private static bool s_IsInitailized = false;
        public static readonly String StaticInitializerTypesAndMembersFilePath = Path.Combine(Application.streamingAssetsPath, "StaticInitializerTypesAndMembers.txt");

        /// <summary>
        /// Also runs from the static constructor, so any first use of this type triggers
        /// initialization.
        /// </summary>
        static StaticInitializerAttribute()
        {
            InitializeValues();
        }

        /// <summary>
        /// Runs once assemblies are loaded; the flag stops a second pass when the static
        /// constructor also calls it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        private static void InitializeValues()
        {
            if (!s_IsInitailized)
            {
                IReadOnlyList<MemberInfo> membersWithInitializer;
                
                // On target platform, there is no possibility to know what types and members have StaticInitialize attribute, 
                // the reason for that it is a big performance cost (for mobiles 17s~23s, just the check of Type.GetMembers 
                // This computation should be done before build the game and the list of types and members should be saved anywhere
                // so when game is started this list can be used to initialize all necessary values. 
                // The below Unit test is used to do this operation
                // The string array is type.FullName and member.Name
                if (ReadFromFile(out String[] info))
                {
                    // get from file
                    membersWithInitializer = GetMembersFromCollection(info);
                }
                else
                {
                    //backup plan, while this takes a while to finish
                    membersWithInitializer = GetMembers();
                }

                foreach (MemberInfo member in membersWithInitializer)
                {
                    if (member is FieldInfo field)
                    {
                        // Reading a static field runs its type's static constructor; a non-static
                        // member would throw here.
                        field.GetValue(null);
                    }
                    else if (member is MethodInfo method)
                    {
                        // Only parameterless static methods work; anything else throws on Invoke.
                        method.Invoke(null, null);
                    }
                }

                // Set only after every member ran, so an exception leaves it false and a later
                // call retries.
                s_IsInitailized = true;
            }
        }

        private static bool ReadFromFile(out String[] info)
        {
            info = new string[0];

            // A missing file is only a warning and falls back to the slow reflection scan.
            if (!File.Exists(StaticInitializerTypesAndMembersFilePath))
            {
                Debug.LogWarning("StaticAttributeTypes file doesn't exist");
                return false;
            }

            info = File.ReadAllLines(StaticInitializerTypesAndMembersFilePath);

            // Lines come in pairs of type name and member name, so an odd count means the file is
            // corrupt.
            if (info.Length % 2 > 0)
            {
                Debug.LogError("Number of lines is not equal");
                return false;
            }

            // An empty file also falls back to scanning, so it never means "nothing to
            // initialize".
            if (info.Length == 0)
            {
                Debug.LogError("File is empty");
                return false;
            }

            return true;
        }

        private static List<MemberInfo> GetMembersFromCollection(IReadOnlyList<String> info)
        {
            List<MemberInfo> membersWithInitializer = new List<MemberInfo>();
            var executingAssembly = Assembly.GetExecutingAssembly();

            for (int i = 0; i < info.Count; i += 2)
            {
                string typeFullName = info[i];
                string memberName = info[i + 1];

                // Only types in the executing assembly are found; an unknown type is logged and
                // skipped.
                Type type = executingAssembly.GetType(typeFullName);

                if (type == null)
                {
                    Debug.LogError("Type " + typeFullName + " not found");
                    continue;
                }

                var members = type.GetMember(memberName);

                if (members.Length == 0)
                {
                    Debug.LogError("Member " + memberName + " not found");
                    continue;
                }

                // With overloads only the first match is used.
                membersWithInitializer.Add(members[0]);
            }

            return membersWithInitializer;
        }

        private static List<MemberInfo> GetMembers()
        {
            // Full scan of public members; it is slow on devices, so the prebuilt file is
            // preferred.
            List<MemberInfo> membersWithInitializer = new List<MemberInfo>(1000);

            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                foreach (var member in type.GetMembers())
                {
                    if (member.IsDefined(typeof(StaticInitializerAttribute), true))
                    {
                        membersWithInitializer.Add(member);
                    }
                }
            }

            return membersWithInitializer;
        }
    }
}
