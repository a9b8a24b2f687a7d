/*
 * Plays a basic attack as stages run by the CombatAction base class. StartStage sets up each
 * stage's animation and state, UpdateCurrentStage moves the attacker every frame, and
 * IsReadyForNextStage decides when a stage is over. The attacker's position is OriginalPosition
 * plus advanceDirection scaled by advanceDistanceCovered, so advancing raises that distance to
 * advanceDistance and returning lowers it to zero along the same line. Damage is dealt when
 * Executing starts, while the weapon overlay plays over the target. Hit also changes the combo
 * counter in CombatEngine and the break gauge through AddBreak.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A plain attack: the attacker runs up to the target (unless it attacks from range), hits
    /// with its strength, and runs back. A break attack hits the secondary targets too and
    /// passes armor and shields.
    /// </summary>
    public class MeleeCombatAction : CombatAction
    {
        /// <summary>
        /// Units per second, and how far short of the target the attacker stops.
        /// </summary>
        private const float advanceSpeed = 1000f;
        private static readonly Vector2 advanceOffset = new Vector2(85, 0);

        private Vector2 advanceDirection;
        private float advanceDistance, advanceDistanceCovered;
        private AnimatingSprite weaponOverlay;

        public bool IsBreakAttack { get; set; }

        public MeleeCombatAction(Combatant combatant)
            : base(combatant)
        {
        }

        public override void Start()
        {
            // A player whose target is missing, dead or dying, or an ally is sent at the first
            // enemy instead; a monster keeps its target.
            if (Combatant is CombatantPlayer && (Target == null || Target.IsDeadOrDying || Target is CombatantPlayer))
                Target = CombatEngine.FirstEnemyTarget;
            Session.Hud.ActionText = Combatant.Character.Name + (IsBreakAttack ? " breaks " : " attacks ") + Target.Character.Name;
            Weapon weapon = Combatant.Character.GetEquippedWeapon();
            weaponOverlay = weapon == null ? null : weapon.Overlay;
            base.Start();
        }

        protected override void StartStage()
        {
            switch (stage)
            {
                case CombatActionStage.Advancing:
                    // The attacker stops 85 units short on its own side: a target at X 600 and an
                    // attacker starting at X 200 give offset -85, so the run ends at X 515.
                    Vector2 offset = Target.Position.X > Combatant.OriginalPosition.X ? -advanceOffset : advanceOffset;
                    advanceDirection = Target.Position + offset - Combatant.OriginalPosition;
                    // A ranged attacker gets zero distance, so Advancing and Returning end at once
                    // and it never leaves its place; Normalize is skipped at zero length.
                    advanceDistance = Combatant.Character.UsesRangedAutoAttack ? 0 : advanceDirection.Length();
                    advanceDistanceCovered = 0;
                    if (advanceDistance > 0)
                    {
                        advanceDirection.Normalize();
                        Combatant.CombatSprite.PlayAnimation("Run-To-Enemy");
                    }
                    break;

                case CombatActionStage.Executing:
                    Combatant.CombatSprite.PlayAnimation("Attack");
                    if (weaponOverlay != null)
                    {
                        // Restarting the overlay from its first frame keeps a completed playback
                        // from an earlier attack from ending Executing at once.
                        weaponOverlay.PlayAnimation(0);
                        weaponOverlay.ResetAnimation();
                    }
                    Hit(Target);
                    // Only a break attack reaches the secondary targets, and those already dead or
                    // dying are skipped.
                    foreach (Combatant target in CombatEngine.SecondaryTargetedCombatants)
                        if (IsBreakAttack && !target.IsDeadOrDying)
                            Hit(target);
                    break;

                case CombatActionStage.Returning:
                    if (Combatant.CombatSprite.DoesAnimationExist("Run-Away-From-Enemy"))
                        Combatant.CombatSprite.PlayAnimation("Run-Away-From-Enemy");
                    else
                        Combatant.CombatSprite.PlayAnimation("Run-To-Enemy");
                    break;

                case CombatActionStage.Finishing:
                    Combatant.Position = Combatant.OriginalPosition;
                    Combatant.CombatSprite.PlayAnimation("Combat-Idle");
                    break;
            }
        }

        protected override void UpdateCurrentStage(GameTime gameTime)
        {
            // At 60 frames per second this is about 16.7 units a frame, so a 400-unit run takes 24
            // frames.
            float distance = advanceSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (stage == CombatActionStage.Advancing)
                advanceDistanceCovered = Math.Min(advanceDistanceCovered + distance, advanceDistance);
            else if (stage == CombatActionStage.Returning)
                advanceDistanceCovered = Math.Max(advanceDistanceCovered - distance, 0);
            else if (stage == CombatActionStage.Executing && weaponOverlay != null)
                weaponOverlay.UpdateAnimation((float)gameTime.ElapsedGameTime.TotalSeconds);
            // The position is rebuilt from the origin every frame rather than added to, so it
            // cannot drift; during Executing the covered distance is unchanged and the attacker
            // stays at the target.
            Combatant.Position = Combatant.OriginalPosition + advanceDirection * advanceDistanceCovered;
        }

        protected override bool IsReadyForNextStage
        {
            get
            {
                switch (stage)
                {
                    case CombatActionStage.Advancing:
                        return advanceDistanceCovered >= advanceDistance;
                    case CombatActionStage.Executing:
                        // Both the attack animation (when the sprite has one) and the overlay must
                        // have finished.
                        return (!Combatant.CombatSprite.DoesAnimationExist("Attack") || Combatant.CombatSprite.IsPlaybackComplete) &&
                            (weaponOverlay == null || weaponOverlay.IsPlaybackComplete);
                    case CombatActionStage.Returning:
                        return advanceDistanceCovered <= 0;
                }
                return true;
            }
        }

        /// <summary>
        /// Strength, 90 to 110 percent, plus one percent per combo point on the players' turn,
        /// where the hit also raises the combo; a monster's hit ends the combo. Both fill the
        /// break gauge, except a break attack.
        /// </summary>
        private void Hit(Combatant target)
        {
            StatisticsValue damage = StatisticsValue.Zero;
            // Strength 50 gives 45 to 55 health damage.
            damage.HealthPoints = Combatant.Statistics.Strength * (0.9f + 0.2f * (float)Session.Random.NextDouble());
            if (CombatEngine.IsPlayersTurn)
            {
                CombatEngine.Combo++;
                // The combo is raised before it scales the hit: 50 damage with the combo now at 3
                // becomes 51.5.
                damage = damage + damage / 100 * CombatEngine.Combo;
            }
            else
                CombatEngine.Combo = 0;
            if (!IsBreakAttack)
                AddBreak(CombatEngine.IsPlayersTurn ? Combatant : target, damage.HealthPoints);
            // Crit is a chance in 100: Next(100) returns 0 to 99, so Crit 25 makes about a quarter
            // of hits critical and Crit 0 none.
            target.Damage(damage, 0, IsBreakAttack, Session.Random.Next(100) < Combatant.Statistics.Crit, StatusEffectType.None);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The overlay is drawn over the target only while its animation is still playing.
            if (stage == CombatActionStage.Executing && weaponOverlay != null && !weaponOverlay.IsPlaybackComplete)
                weaponOverlay.Draw(spriteBatch, Target.Position, 0f);
        }
    }
}
