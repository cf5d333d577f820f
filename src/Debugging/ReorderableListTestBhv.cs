/*
 * Inspector test data with nested serializable classes, an array inside a list, and a plain int
 * array. It has no behaviour and also runs in edit mode.
 */
using UnityEngine;

namespace Assets.Code.Debugging
{
    [ExecuteAlways]
    public class ReorderableListTestBhv : MonoBehaviour
    {
        [System.Serializable]
        public class InnerData
        {
            [Range(0f, 1f)]
            public float    coolness;
            public GameObject coolTarget;
        }

        [System.Serializable]
        public class Data
        {
            public int      value;
            public InnerData[] moreData;
            public InnerData evenMoreData;

            public string name = "Some Data";
        }

        public System.Collections.Generic.List<Data> datas;

        public int[] numbers;
    }
}
