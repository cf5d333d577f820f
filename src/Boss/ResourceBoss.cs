/*
 * Defines a ScriptableObject that holds a boss's large and small blessing sprites, plus a database
 * asset type that collects those objects.
 */
using UnityEngine;

namespace Assets.Code.Boss
{
    [CreateAssetMenu(fileName = "Boss Resource", menuName = "TalbeVik/Resources/Boss Resource")]
    public class ResourceBoss : ScriptableObject
    {
        public Sprite m_BlessingSprite;
        public Sprite m_BlessingSprite_Small;
    }

    [CreateAssetMenu(fileName = "BossDatabase", menuName = "TalbeVik/ResourceDatabase/Boss")]
    public class ResourceDatabaseBoss : Resource.ResourceDatabaseObject<ResourceBoss>
    {
    }
}
