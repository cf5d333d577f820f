/*
 * UI debug panel that shows a number drawn between 0 and 10_000 for the identifier typed into the
 * input field.
 */
using Assets.Code.Game;
using Assets.Code.Math;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Debugging
{
    public class RandomDisplay : MonoBehaviour
    {
        public InputField identifier;
        public Text value;

        RandomIdentifierDynamic randomId;

        void Start()
        {
            value.text = "-";
        }

        public void GenerateValue()
        {
            // The identifier object is rebuilt only when the typed text changes, so repeated
            // clicks keep using the same one.
            if (randomId == null || randomId.GetIdentifier() != identifier.text)
                randomId = new RandomIdentifierDynamic(identifier.text);

            value.text = RandomContainer.Range(randomId, 0, 10_000).ToString();
        }
    }
}
