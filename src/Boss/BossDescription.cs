/*
 * Builds a boss modifier's text by joining the description of its actor data effects and the
 * description of its external buffs, in that order, skipping any part that is null or empty.
 */
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Buff;

namespace Assets.Code.Boss
{
	public static class BossDescription
	{
		public static string GetBossModifierDescription(BossModifierDefinition bossDef)
		{
			StringBuilder sb = new StringBuilder();
			
			ActorDataEffects actorDataEffects = bossDef.ActorDataEffects;
			if (actorDataEffects != null)
			{
				string actorDataEffectsDescription = ActorDataEffectDescription.GetDescription(actorDataEffects, null, false);
				if (!string.IsNullOrEmpty(actorDataEffectsDescription))
				{
					if (!string.IsNullOrEmpty(sb.ToString()))
					{
						sb.AppendLine();
					}
					sb.Append(actorDataEffectsDescription);
				}
			}

			DataExternalBuffs externalBuffs = bossDef.DataExternalBuffs;
			if (externalBuffs != null)
			{
				string dataExternalBuffsDescription = BuffDescription.GetDataExternalBuffsDescription(externalBuffs);
				if (!string.IsNullOrEmpty(dataExternalBuffsDescription))
				{
					// A line break is added only if the effects text was appended first. A lone
					// buffs text therefore has no leading blank line.
					if (!string.IsNullOrEmpty(sb.ToString()))
					{
						sb.AppendLine();
					}
					sb.Append(dataExternalBuffsDescription);
				}
			}

			return sb.ToString();
		}
	}
}
