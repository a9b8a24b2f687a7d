using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Uses a special skill of the skill tree in battle.
    /// </summary>
    public class SpecialSkillCombatAction : CombatAction
    {
        private SpecialSkill specialSkill;

        public SpecialSkillCombatAction(Combatant combatant, SpecialSkill specialSkill)
            : base(combatant)
        {
            this.specialSkill = specialSkill;
        }
    }
}
