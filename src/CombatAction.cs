using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// An action a combatant takes in its turn, run through the stages of CombatActionStage:
    /// Start enters Preparing, and each Update moves on to the next stage once
    /// IsReadyForNextStage allows it, until Complete.
    /// </summary>
    public abstract class CombatAction
    {
        protected CombatActionStage stage = CombatActionStage.NotStarted;

        public Combatant Combatant { get; private set; }
        public Combatant Target { get; set; }
        public int AdjacentTargets { get; set; }
        /// <summary>
        /// A monster takes, of the actions it can use, the one with the highest priority.
        /// </summary>
        public int CombatPriority { get; set; }
        public CombatActionStage Stage { get { return stage; } }
        public bool IsComplete { get { return stage == CombatActionStage.Complete; } }

        public virtual bool IsOffensive { get { return true; } }
        public virtual bool IsCharacterValidUser { get { return true; } }
        public virtual bool IsTargetNeeded { get { return true; } }
        protected virtual bool IsReadyForNextStage { get { return true; } }

        protected CombatAction(Combatant combatant)
        {
            Combatant = combatant;
        }

        protected virtual void StartStage()
        {
        }

        protected virtual void UpdateCurrentStage(GameTime gameTime)
        {
        }

        /// <summary>
        /// A plain attack rolls 0 to 99.
        /// </summary>
        public virtual void GenerateCombatPriority(Random random)
        {
            CombatPriority = random.Next(100);
        }

        public virtual void Start()
        {
            stage = CombatActionStage.Preparing;
            StartStage();
        }

        public virtual void Update(GameTime gameTime)
        {
            UpdateCurrentStage(gameTime);
            if (stage != CombatActionStage.Complete && IsReadyForNextStage)
            {
                stage++;
                StartStage();
            }
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Adds a hit's share to the party's break gauge, from the player's factors: the acting
        /// player's on the players' turn, the player hit on the monsters' turn. Full damage of
        /// half the player's level, with factors summing to 1, adds 1.
        /// </summary>
        protected static void AddBreak(Combatant player, float damage)
        {
            Player character = (Player)player.Character;
            float factor = character.CharacterSkillTree.BreakFactorIncreaseCharacter + character.BreakFactor;
            Session.Party.BreakValue += (int)(factor * damage / (character.CharacterLevel * 0.5f));
        }
    }
}
