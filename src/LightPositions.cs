/*
 * Keeps a serialized list of light position names in a ScriptableObject, loaded lazily by asset
 * name and cached in a static field. Lookups map names to indices and fall back to 0, the
 * no-selection entry in the default list.
 */
using System.Linq;
using UnityEngine;
using Cinemachine;
using Assets.Code.Utils;

namespace Assets.Code
{
    public class LightPositions : ScriptableObject
    {
        private const string NO_SELECTION = "-No Selection-";
        public const string PATH = "Assets/Code/Rendering/Lighting/AttackLighting/Resources/LightPositions.asset";
        private const string LightPositionsName = "LightPositions.asset";

        private static LightPositions instance = null;

        [SerializeField] private string[] m_Types = new string[] { NO_SELECTION, "Face" };

        public bool Contains(string toCheck) => m_Types.Contains(toCheck);

        public int Index(string toCheck)
        {
            // Null, empty or unknown names map to index 0; a duplicated name resolves to its first
            // occurrence.
            if (string.IsNullOrEmpty(toCheck) || !Contains(toCheck))
                return 0;

            return m_Types.ToList().IndexOf(toCheck);
        }

        public string this[int index] => m_Types[index];

        public int this[string str] => Index(str);


        public static string[] AllTypes => Instance.m_Types;
        public static int Length => Instance.m_Types.Length;
        public static LightPositions Instance
        {
            get
            {
                // Unity's object bool check also treats a destroyed asset as missing, which
                // triggers a reload.
                if (!instance)
                    instance = AddressableUtils.LoadAsset<LightPositions>(LightPositionsName);

                return instance;
            }
        }

        /// <summary>
        /// Returns the internal array itself, so writes through it change the asset's list.
        /// </summary>
        public static implicit operator string[](LightPositions lp) => lp.m_Types;
    }
}
