// Stand-in for Cinemachine: the inspector attribute that shows a string field as a tag picker.
using UnityEngine;

namespace Cinemachine
{
    public sealed class TagFieldAttribute : PropertyAttribute { }
}
