/*
 * Drives SkillInstance through a fixed set of four class skills. Each test equips or unequips with
 * SetIsEquipped, passing the whole array so the other skills' orders can shift, then compares the
 * outcome as one string built by Order. Each test gets a fresh ActorSystems set up with the named
 * skill library, which is disposed after it.
 */
using System;
using System.Linq;
using Assets.Code.Skill;
using Assets.Code.Source;
using Xunit;

namespace Game.Tests.Actors
{
    /// <summary>
    /// A hero's combat skills: equipping puts a skill last in the equipped order, unequipping closes the gap,
    /// skills that are always equipped stay out of the order and the count, and the equip state survives a save.
    /// </summary>
    public class ActorSkillTests : IDisposable
    {
        private readonly ActorSystems m_systems = new ActorSystems(new[] { "Assets.Code.Actor.LibraryActorDataSkill" });

        public void Dispose() => m_systems.Dispose();

        /// <summary>
        /// move is built with true as its third argument and is the skill the tests treat as always
        /// equipped: it reads order 0, is left out of the count and can't change its equip state.
        /// </summary>
        private static SkillInstance[] Skills() => new[]
        {
            new SkillInstance("move", SourceType.CLASS, true, true),
            new SkillInstance("slash", SourceType.CLASS, false, true),
            new SkillInstance("parry", SourceType.CLASS, false, true),
            new SkillInstance("lunge", SourceType.CLASS, false, true),
        };

        /// <summary>
        /// Gives for example "move:0 slash:2 parry:3 lunge:-", with a dash for a skill that is not
        /// equipped.
        /// </summary>
        private static string Order(SkillInstance[] skills) =>
            string.Join(" ", skills.Select(s => s.SkillId + ":" + (s.GetIsEquipped() ? s.GetEquippedOrder().ToString() : "-")));

        [Fact]
        public void EquippingGoesLastUnequippingClosesTheGapAndAlwaysEquippedSkillsStayOutOfTheOrder()
        {
            SkillInstance[] skills = Skills();

            skills[3].SetIsEquipped(true, skills);
            skills[1].SetIsEquipped(true, skills);
            skills[2].SetIsEquipped(true, skills);
            // Traced: lunge is equipped first and gets 1, then slash 2 and parry 3; move keeps 0
            // and is not counted, so the count is 3.
            Assert.Equal("move:0 slash:2 parry:3 lunge:1", Order(skills));
            Assert.Equal(3, skills.GetNumberOfSkillsEquipped());

            skills[3].SetIsEquipped(false, skills);
            // Removing lunge's 1 moves slash from 2 to 1 and parry from 3 to 2.
            Assert.Equal("move:0 slash:1 parry:2 lunge:-", Order(skills));

            skills[3].SetIsEquipped(true, skills);
            Assert.Equal("move:0 slash:1 parry:2 lunge:3", Order(skills));
            Assert.False(skills[0].GetCanChangeEquip());
        }

        [Fact]
        public void SavedSkillComesBackWithItsEquipStateAndOrder()
        {
            SkillInstance[] skills = Skills();
            skills[2].SetIsEquipped(true, skills);
            skills[1].SetIsEquipped(true, skills);

            SkillInstance[] loaded = skills.Select(s => SkillInstance.FromJson(s.ToJson())).ToArray();

            Assert.Equal(Order(skills), Order(loaded));
            // parry was equipped before slash, so it reads 1 and slash 2, and the loaded copies
            // agree.
            Assert.Equal("move:0 slash:2 parry:1 lunge:-", Order(loaded));
            Assert.True(loaded[0].m_IsAlwaysEquipped);
            Assert.Equal(SourceType.CLASS, loaded[1].m_SourceType);
        }
    }
}
