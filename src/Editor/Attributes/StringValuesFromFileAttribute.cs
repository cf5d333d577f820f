/*
 * Inspector property attribute that stores one file path, given where the attribute is applied, in
 * a read-only public field.
 */
using UnityEngine;

namespace Assets.Code.Editor.Attributes
{
    public class StringValuesFromFileAttribute : PropertyAttribute
    {
        public StringValuesFromFileAttribute(string editorFilePath)
        {
            m_editorFilePath = editorFilePath;
        }

        public readonly string m_editorFilePath;
    }
}
