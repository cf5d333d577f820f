/*
 * Writes the startup list of members for static initialization to a file. It scans every type in
 * the executing assembly for members marked with StaticInitializerAttribute. It writes each match
 * to the path in StaticInitializerAttribute.StaticInitializerTypesAndMembersFilePath as two lines:
 * the type's full name, then the member name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Assets.Code.Utils.Attributes
{
    public static class CollectTypesAndMembersForStaticInitialization
    {
        public static void CollectMembersAndWriteToFile()
        {
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            var sb = new StringBuilder();

            foreach (Type type in types)
            {
                // GetMembers with no binding flags returns only public members, so a non-public
                // member carrying the attribute is not listed.
                foreach (var member in type.GetMembers())
                {
                    if (member.IsDefined(typeof(StaticInitializerAttribute), true))
                    {
                        sb.AppendLine(type.FullName);
                        sb.AppendLine(member.Name);
                    }
                }
            }

            // WriteAllText replaces any list already at that path.
            File.WriteAllText(StaticInitializerAttribute.StaticInitializerTypesAndMembersFilePath, sb.ToString());
            Debug.Log("The list of types and members for static initialization is saved: " + StaticInitializerAttribute.StaticInitializerTypesAndMembersFilePath);
        }
    }
}
