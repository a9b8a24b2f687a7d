using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Uses a special skill of the skill tree in battle: its skill runs as any other skill.
    /// </summary>
    class SpecialSkillCombatAction : SkillCombatAction
    {
        public SpecialSkillCombatAction(Combatant combatant, SpecialSkill specialSkill)
            : base(combatant, specialSkill.Skill)
        {
        }
    }
}
