using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Aphelion
{
    /// <summary>
    /// An action a combatant takes in its turn, run through the stages of CombatActionStage.
    /// </summary>
    public abstract class CombatAction
    {
        protected CombatActionStage stage = CombatActionStage.NotStarted;

        public Combatant Combatant { get; private set; }
        public Combatant Target { get; set; }
        public int AdjacentTargets { get; set; }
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

        public virtual void GenerateCombatPriority(Random random)
        {
        }

        public virtual void Start()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
        }
    }
}
