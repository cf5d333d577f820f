/*
 * Read-only view of what an inn provides: effects for heroes and effects with no actor, data
 * containers for the inn and the next biome, and loot table ids for bonus loot and the store.
 */
using Assets.Code.Data;
using Assets.Code.Effect;
using System.Collections.Generic;

namespace Assets.Code.Inn
{
	public interface IInnComponent
	{
		IReadOnlyList<EffectDefinition> HeroEffects { get; }
		IReadOnlyList<EffectDefinition> ActorlessEffects { get; }
		DataContainer InnDataContainer { get; }
		DataContainer NextBiomeDataContainer { get; }

		// Bonus Loot
		bool IsBonusLootExclusive { get; }
		IReadOnlyList<string> BonusLootTableIds { get; }
		IReadOnlyList<string> StoreLootTableIds { get; }
	}
}
