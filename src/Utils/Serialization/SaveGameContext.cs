/*
 * Mutable holder for save parameters; IsPostponedSave starts false unless set.
 */
using System;

namespace Assets.Code.Utils.Serialization
{
    public class SaveGameContext
    {
        public float Time;
        public int Version;
        public string SaveFolder;
        public string NodeTypeName;
        public bool IsPostponedSave = false;
    }
}
