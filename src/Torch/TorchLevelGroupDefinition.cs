/*
 * A named group of torch levels parsed from CSV text, whose "torch_levels" cells are turned into
 * level definitions by TorchParse. Init does nothing and Validate always passes.
 */
using Assets.Code.Library;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Torch
{
    public class TorchLevelGroupDefinition : ILibraryElement<string>
    {
        public readonly string m_Id;
        private List<TorchLevelDefinition> m_TorchLevels;

        public TorchLevelGroupDefinition()
        {
            m_TorchLevels = new List<TorchLevelDefinition>();
        }

        public TorchLevelGroupDefinition(string id, string csvText) : this()
        {
            m_Id = id;
            // The callback handles only the "torch_levels" key and returns false for any other
            // key, reporting it as not handled here.
            CsvUtils.ParseText(csvText, id, this, true, (key, cells) =>
            {
                bool isHandled = false;
                if (key == "torch_levels")
                {
                    isHandled = TorchParse.ParseCellsIntoTorchLevels(cells, GetType(), id, m_TorchLevels);
                }
                return isHandled;
            });
        }

        public void Init()
        {

        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public bool Validate()
        {
            return true;
        }

        public IReadOnlyList<TorchLevelDefinition> TorchLevels { get { return m_TorchLevels; } }
    }
}
