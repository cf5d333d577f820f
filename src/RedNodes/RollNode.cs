/*
 * A node that branches randomly. EvaluateExit draws a value from the node random stream and leaves
 * through Out when the value is at or below the chance, and through Failed otherwise. The chance
 * is m_RollChance unless a constant string is set; in that case the string is parsed as a number
 * or looked up as a game constant.
 */
using Assets.Code.CommonLogic;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.RedNodes.Attributes;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.RedNodes {
	/// <summary>
	/// Listed as valid in story, banter and AI graphs.
	/// </summary>
	[RedNode("#d7f542", RedNodeGraphType.STORY, RedNodeGraphType.BANTER, RedNodeGraphType.AI)]
	public class RollNode : RedNode {
        [SerializeField]
        private RedPort m_FailedPort = new RedPort("Failed");

        [SerializeField]
        [Range(0, 1)]
        private float m_RollChance = 0.5f;
        public  float RollChance { get { return m_RollChance; } }

        public static string PORTNAME_Failed = "Failed";

        [SerializeField]
        [GameConstants("chance", true)]
        private string m_gameConstantString = string.Empty;  // This is Stats:LibraryGameConstants definitions
        public string ChanceString { get { return m_gameConstantString; } set { m_gameConstantString = value; } }

        protected override void Setup() {
            // Setup runs from the base constructor, but C# field initializers run first, so
            // m_FailedPort already exists here; Out comes first and Failed second in the port
            // order.
            AddPorts(m_OutPort, m_FailedPort);
        }

		public override RedPort EvaluateExit(IParameterSource parameterSource) {
			float value = RandomContainer.GetValue(RandomIdentifier.NODE);
            float chance = m_RollChance;
            if (!string.IsNullOrEmpty(m_gameConstantString))
            {
                 if (!GetFloatValue(m_gameConstantString, out chance))
                {
                    Debug.LogError("Could not get float value " + m_gameConstantString);
                    chance = m_RollChance;
                }
            }

            Debug.LogFormat("Roll Node rolled {0} for chance on {1}", value, chance);
			// With a chance of 0.3, a roll of 0.25 or exactly 0.3 exits Out and a roll of 0.4
			// exits Failed.
			return (value <= chance) ? m_OutPort : m_FailedPort;
		}

        /// <summary>
        /// Text such as "0.25" parses as a number in the invariant culture; any other non-empty
        /// text is looked up as a game constant name and also returns true.
        /// </summary>
        public bool GetFloatValue(string floatString, out float result) {
            if (string.IsNullOrEmpty(floatString))
            {
                result = 0;
                return false;
            }

            if (ParseInvariantUtils.TryParse(floatString, out result))
            {
                return true;
            }

            result = Game.Constants.LibraryGameConstants.GetValue(floatString);
            return true;
        }
    }
}
