using System;
using Assets.Code.Library;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Quest
{
    /// <summary>
    /// Custom enum of quest categories, whose only defined value is "profile".
    /// </summary>
    public class QuestType : CustomEnum<QuestType>
    {
        private QuestType(string name) : base(name)
        {
        }

        [StaticInitializer]
        public readonly static QuestType PROFILE = new QuestType("PROFILE".ToLowerInvariant());
    }
}
