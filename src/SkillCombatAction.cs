/*
 * Runs one use of a skill in battle as a series of stages. StartStage sets each stage up,
 * UpdateCurrentStage moves sprites every frame, and IsReadyForNextStage decides when a stage ends;
 * all three override hooks of CombatAction. Melee skills run the attacker up beside the target and
 * back. Other skills fly the skill sprite from caster to target. ApplySkill deals damage or
 * healing for each hit effect and flags it Applied so it fires once per use, updating shared
 * combo, break and secondary-target state in CombatEngine and Session.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Needs a non-null Skill. That skill's sprite and overlay objects are animated, reset and
    /// drawn from here.
    /// </summary>
    class SkillCombatAction
        : CombatAction
    {
        /// <summary>
        /// Runs as each stage begins. It sets the starting positions, animations and sounds that
        /// UpdateCurrentStage, IsReadyForNextStage and Draw then read.
        /// </summary>
        protected override void StartStage()
        {
            switch (this.stage)
            {
                case CombatActionStage.Preparing:
                    // Melee skills play no cast or creation animation here, and
                    // IsReadyForNextStage lets them leave Preparing at once.
                    if (!this.skill.IsMeleeAttack)
                    {
                        // The skill sprite starts on the caster, where Draw shows its creation
                        // animation.
                        this.skillSpritePosition = this.Combatant.Position;

                        // The caster plays the generic SpecialCast animation unless the skill
                        // names a cast animation of its own.
                        if (string.IsNullOrEmpty(this.skill.UseSpecialCastAnimation) || this.skill.IsMeleeAttack)
                        {
                            this.Combatant.CombatSprite.PlayAnimation("SpecialCast");
                            this.skill.SkillSprite.PlayAnimation("Creation");
                        }
                        else
                        {
                            this.Combatant.CombatSprite.PlayAnimation(this.skill.UseSpecialCastAnimation);
                            this.skill.SkillSprite.PlayAnimation("Creation");
                        }
                    }
                    // The cost is paid for every skill, melee or not, as soon as preparation
                    // begins.
                    this.Combatant.PayCostForSkill(this.skill);
                    break;

                case CombatActionStage.Advancing:
                    if (!this.skill.IsMeleeAttack)
                    {
                        this.skill.SkillSprite.PlayAnimation("Traveling");

                        // Figure out the direction and distance to move
                        this.projectileDirection = this.Target.Position - this.Combatant.OriginalPosition;
                        // The vector is measured from OriginalPosition, the same base point
                        // UpdateCurrentStage uses for the projectile. Its length is taken before
                        // Normalize turns it into a unit vector. Example: origin (100, 300) and
                        // target (700, 300) give (600, 0), a total of 600 and a direction of (1,
                        // 0). At projectileSpeed 600 the flight takes about one second.
                        this.totalProjectileDistance = this.projectileDirection.Length();
                        this.projectileDirection.Normalize();

                        // Reset the distance moved to 0
                        this.projectileDistanceCovered = 0.0f;

                        // Flip sprite if target is playing from the right
                        if (this.Target.Position.X > this.Combatant.Position.X)
                        {
                            this.projectileSpriteEffect = SpriteEffects.FlipHorizontally;
                        }
                        else
                        {
                            this.projectileSpriteEffect = SpriteEffects.None;
                        }

                        // A cue is played only when one comes back for the traveling cue name;
                        // Executing stops it on impact.
                        this.projectileCue = AudioManager.GetCue(this.skill.TravelingCueName);
                        if (this.projectileCue != null)
                        {
                            this.projectileCue.Play();
                        }
                    }
                    else
                    {
                        // The attacker runs along a line from OriginalPosition to a point that
                        // advanceOffset holds short of the target, on the side the attacker comes
                        // from.
                        this.Combatant.CombatSprite.PlayAnimation("Run-To-Enemy");

                        // Figure out the direction and distance to move
                        if (this.Target.Position.X > this.Combatant.Position.X)
                            this.advanceDirection = this.Target.Position - this.Combatant.OriginalPosition - SkillCombatAction.advanceOffset;
                        else
                            this.advanceDirection = this.Target.Position - this.Combatant.OriginalPosition + SkillCombatAction.advanceOffset;
                        // Example: origin (100, 300) and a target at (700, 300) on the right give
                        // (515, 0). That is a run of 515 ending at X 615, which is 85 left of the
                        // target. At advanceSpeed 1000 the run takes about half a second. A target
                        // on the left gets the offset added instead of subtracted.
                        this.totalAdvanceDistance = this.advanceDirection.Length();
                        this.advanceDirection.Normalize();

                        // Reset the distance moved to 0
                        this.advanceDistanceCovered = 0.0f;
                    }
                    break;

                case CombatActionStage.Executing:
                    // For melee this is the attacker's stopping point beside the target; other
                    // skills strike where the projectile ended, on the target.
                    this.skillSpritePosition = this.skill.IsMeleeAttack ?
                        this.Combatant.OriginalPosition + advanceDirection * totalAdvanceDistance : this.Target.Position;

                    // The impact animation replaces the traveling one and is reset. ApplySkill and
                    // IsReadyForNextStage then follow its frames and whether it has finished.
                    this.skill.SkillSprite.PlayAnimation("Impact");
                    this.skill.SkillSprite.ResetAnimation();

                    if (this.projectileCue != null)
                    {
                        // Stopped immediately so the traveling sound does not continue past the
                        // impact.
                        this.projectileCue.Stop(AudioStopOptions.Immediate);
                    }

                    // ApplySkill is called here, on every Executing frame, and again when
                    // Returning starts. The Applied flag on each hit effect stops those repeated
                    // calls from applying any effect twice.
                    this.ApplySkill(this.Target);
                    if (this.skill.Overlay != null)
                    {
                        this.skill.Overlay.PlayAnimation(0);
                        this.skill.Overlay.ResetAnimation();
                    }

                    if (this.skill.IsMeleeAttack)
                    {
                        this.Combatant.Position = new Vector2(-500, -500); // Move them off screen while the skill plays.
                    }
                    break;

                case CombatActionStage.Returning:
                    if (this.skill.IsMeleeAttack)
                    {
                        if (this.Combatant.CombatSprite.DoesAnimationExist("Run-Away-From-Enemy")) // Try to use the Run-Away-From-Enemy animation, if there is one.
                            this.Combatant.CombatSprite.PlayAnimation("Run-Away-From-Enemy");
                        else
                            this.Combatant.CombatSprite.PlayAnimation("Run-To-Enemy"); // Fall back to the run animation if that animation doesn't exist.
                    }
                    this.ApplySkill(this.Target); // just in case the attack doesn't connect.
                    if (!this.skill.IsMeleeAttack)
                    {
                        // Non-melee casters have no run back, so they go straight to idle.
                        this.Combatant.CombatSprite.PlayAnimation("Combat-Idle");
                    }
                    break;

                case CombatActionStage.Finishing:
                    // Finishing and Complete only set the idle animation.
                    this.Combatant.CombatSprite.PlayAnimation("Combat-Idle");
                    break;

                case CombatActionStage.Complete:
                    this.Combatant.CombatSprite.PlayAnimation("Combat-Idle");
                    break;
            }
        }

        /// <summary>
        /// Called each frame for the active stage. dt is the frame time in seconds, so the speed
        /// constants are distances per second.
        /// </summary>
        protected override void UpdateCurrentStage(GameTime gameTime)
        {
            var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            switch (this.stage)
            {
                case CombatActionStage.Advancing:
            if (!this.skill.IsMeleeAttack)
            {
                    // This step is not clamped and can pass the total; IsReadyForNextStage then
                    // sets projectileDistanceCovered back to totalProjectileDistance.
                    if (this.projectileDistanceCovered < this.totalProjectileDistance)
                    {
                        this.projectileDistanceCovered += SkillCombatAction.projectileSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    // The projectile position is rebuilt from OriginalPosition every frame rather
                    // than moved step by step.
                    this.skillSpritePosition = this.Combatant.OriginalPosition + this.projectileDirection * this.projectileDistanceCovered;
            }
            else
            {
                    if (this.advanceDistanceCovered < this.totalAdvanceDistance)
                    {
                        // Math.Min stops the runner exactly at the end point. Example: 500 covered
                        // of 515 with dt 0.016 gives 500 + 16 = 516, which becomes 515.
                        this.advanceDistanceCovered = Math.Min(
                            (this.advanceDistanceCovered + SkillCombatAction.advanceSpeed * dt),
                            this.totalAdvanceDistance);
                    }

                this.Combatant.Position =
                    this.Combatant.OriginalPosition + this.advanceDirection * this.advanceDistanceCovered;
                }
                    break;

                case CombatActionStage.Executing:
                    // Hit effects are checked every frame, so effects tied to a frame fire as the
                    // impact animation reaches them.
                    this.ApplySkill(this.Target);
                    break;

                case CombatActionStage.Returning:
                    if (this.skill.IsMeleeAttack)
                    {
                        // Walks back along the same line at the same speed. The distance can fall
                        // below zero here, and IsReadyForNextStage clamps it.
                        if (this.advanceDistanceCovered > 0.0f)
                        {
                            this.advanceDistanceCovered -= SkillCombatAction.advanceSpeed * dt;
                        }

                        // Rebuilding the position from OriginalPosition also brings the attacker
                        // back from the off-screen spot set in Executing.
                        this.Combatant.Position =
                            this.Combatant.OriginalPosition + this.advanceDirection * this.advanceDistanceCovered;
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides for each stage whether the action may move on; some branches also clamp
        /// distances and snap positions when they return true. Stages not handled here, and
        /// Returning for non-melee skills, fall back to the base property.
        /// </summary>
        protected override bool IsReadyForNextStage
        {
            get
            {
                switch (this.stage)
                {
                    case CombatActionStage.Preparing:
                        // Melee skills do not wait. Other skills wait until both the caster's cast
                        // animation and the skill's creation animation have finished.
                        return this.skill.IsMeleeAttack || (this.Combatant.CombatSprite.IsPlaybackComplete && this.skill.SkillSprite.IsPlaybackComplete);

                    case CombatActionStage.Advancing:
                        if (!this.skill.IsMeleeAttack)
                        {
                            // Advancing ends when either the traveling animation finishes or the
                            // flight distance is reached, whichever comes first. The covered
                            // distance is then set to the full total.
                            if (this.skill.SkillSprite.IsPlaybackComplete || projectileDistanceCovered >= totalProjectileDistance)
                            {
                                this.projectileDistanceCovered = this.totalProjectileDistance;
                                return true;
                            }
                            return false;
                        }
                        else
                        {
                            // A character that uses a ranged auto attack leaves Advancing at once,
                            // without running to the target.
                            if (this.Combatant.Character.UsesRangedAutoAttack)
                            {
                                return true;
                            }

                            if (this.advanceDistanceCovered >= this.totalAdvanceDistance)
                            {
                                this.advanceDistanceCovered = this.totalAdvanceDistance;
                                // Snaps the attacker exactly onto the stopping point, which
                                // Executing also uses for the skill sprite.
                                this.Combatant.Position = this.Combatant.OriginalPosition + this.advanceDirection * this.totalAdvanceDistance;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }

                    case CombatActionStage.Returning:
                    if (this.skill.IsMeleeAttack)
                    {
                        if (this.advanceDistanceCovered <= 0.0f)
                        {
                            this.advanceDistanceCovered = 0.0f;
                            // Snaps back to OriginalPosition once the walk back has reached zero
                            // or gone below it.
                            this.Combatant.Position = this.Combatant.OriginalPosition;
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;

                    case CombatActionStage.Executing:
                        // With the default cast animation, or for melee, Executing ends when the
                        // skill sprite and any overlay have finished. A skill with its own cast
                        // animation waits on the caster's sprite and any overlay instead.
                        if (string.IsNullOrEmpty(this.skill.UseSpecialCastAnimation) || this.skill.IsMeleeAttack)
                        {
                            if (this.skill.Overlay != null)
                            {
                                return this.skill.SkillSprite.IsPlaybackComplete && this.skill.Overlay.IsPlaybackComplete;
                            }
                            return this.skill.SkillSprite.IsPlaybackComplete;
                        }
                        else
                        {
                            if (this.skill.Overlay != null)
                            {
                                return this.Combatant.CombatSprite.IsPlaybackComplete && this.skill.Overlay.IsPlaybackComplete;
                            }
                            return this.Combatant.CombatSprite.IsPlaybackComplete;
                        }
            }

            return base.IsReadyForNextStage;
            }
        }

        /// <summary>
        /// Checks every hit effect of the skill and applies the ones now due to skillTarget and to
        /// each living secondary target. An effect is due once the skill sprite reaches its nonzero
        /// FrameNumber, or otherwise once the sprite finishes playing. Example: effects at frames 3
        /// and 6 fire on the calls where CurrentFrame first reaches 3 and 6. An effect at frame 0
        /// waits until playback ends.
        /// </summary>
        private void ApplySkill(Combatant skillTarget)
        {
            var damageAmount = new StatisticsValue();
            var buffAmount = new StatisticsValue();
            // check for combat effects
            for (var i = 0; i <= this.Skill.HitEffectList.Count - 1; i++)
        {
                // FrameNumber 0 keeps an effect out of the first branch and leaves it to the
                // completion branch below.
                var currentHitEffect = this.Skill.HitEffectList[i];
                // Hit every target frame number for multi-hit
                if (currentHitEffect.FrameNumber <= this.Skill.SkillSprite.CurrentFrame && !currentHitEffect.Applied && currentHitEffect.FrameNumber != 0)
                {
                    // Damage and buff are rolled again for each hit, from that hit's own ranges.
                    damageAmount = SkillCombatAction.CalculateSkillDamage(
                        this.Combatant,
                        Skill,
                        i);
                    buffAmount = SkillCombatAction.CalculateSkillBuffEffect(
                        this.Combatant,
                        Skill,
                        i);
                    AudioManager.PlayCue(skill.ImpactCueName);

                    // Attack / Item effects
                    if (this.skill.IsOffensive)
                {
                        damageAmount.ApplyMaximum(default(StatisticsValue));

                        // Increase dynamic attack based on combo
                        if (CombatEngine.IsPlayersTurn)
                        {
                            // On the player's turn each offensive hit raises the combo before the
                            // damage is applied, so the first hit already counts itself. On the
                            // enemy's turn the combo goes back to 0.
                            ++CombatEngine.Combo;
                            if (skill.IsBreakAttack == false)
                            {
                                // Break gain is (skill-tree break increase + character break
                                // factor) × health damage ÷ (level × 0.5). Example: factors
                                // summing to 0.2, 50 health damage and level 10 give 0.2 × 50 ÷ 5
                                // = 2. The result is cast to int, so 1.9 adds 1. Break attacks add
                                // nothing here.
                                var breakIncrease = (((Player)(Combatant.Character)).CharacterSkillTree.BreakFactorIncreaseCharacter
                                        + Combatant.Character.BreakFactor) *
                                                    (damageAmount.HealthPoints / (Combatant.Character.CharacterLevel * 0.5f));

                                // Not an instant Break
                                Session.Party.BreakValue += (int)breakIncrease;
                            }
                        }
                        else
                        {
                            CombatEngine.Combo = 0;
                            if (skill.IsBreakAttack == false)
                            {
                                // On the enemy's turn the same formula uses the target's
                                // character, and the gain still goes to the party's BreakValue.
                                var breakIncrease = (((Player) (Target.Character)).CharacterSkillTree.BreakFactorIncreaseCharacter +
                                                     Target.Character.BreakFactor)*
                                                    (damageAmount.HealthPoints/(Target.Character.CharacterLevel*0.5f));

                                // Not an instant Break
                                Session.Party.BreakValue += (int) breakIncrease;
                            }
                        }

                        // Each combo point adds 1% of the damage: with Combo 5, damage of 200
                        // becomes 200 + 200 / 100 × 5 = 210. Next(100) returns 0 to 99 and the hit
                        // crits when the roll is at most the caster's Crit, so Crit 10 succeeds on
                        // 11 of the 100 values.
                        skillTarget.Damage(
                            damageAmount + (damageAmount / 100 * CombatEngine.Combo),
                            this.skill.TargetDuration, false, (Session.Random.Next(100) <= Combatant.Statistics.Crit), this.skill.StatusEffectType);

                        skillTarget.AddBuffEffect(
                            buffAmount, this.skill.TargetBuffDuration);

                        // For Cyclonic/AOE
                        foreach (var target in CombatEngine.SecondaryTargetedCombatants)
                    {
                            // Dead or dying secondary targets are skipped. Each living one takes
                            // the same rolled amount with its own crit roll, and on the player's
                            // turn adds one to the combo.
                            if (!target.IsDeadOrDying)
                            {
                                target.Damage(
                                    damageAmount + (damageAmount / 100*CombatEngine.Combo), this.skill.TargetDuration, false, (Session.Random.Next(100) <= Combatant.Statistics.Crit),
                                    this.skill.StatusEffectType);

                                target.AddBuffEffect(
                                    buffAmount, this.skill.TargetBuffDuration);

                                // Increase combo AOE multiples
                                if (CombatEngine.IsPlayersTurn)
                                {
                                    ++CombatEngine.Combo;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-offensive skills heal instead of damaging, with no combo bonus and
                        // no break gain.
                        damageAmount.ApplyMaximum(default(StatisticsValue));
                            skillTarget.Heal(
                                damageAmount,
                                this.Skill.TargetDuration,
                                false);

                            skillTarget.AddBuffEffect(buffAmount, this.skill.TargetBuffDuration);

                        foreach (var target in CombatEngine.SecondaryTargetedCombatants)
                    {
                            // Don't heal the dead.
                            if (!target.IsDeadOrDying)
                            {
                                target.Heal(
                                    damageAmount,
                                    this.Skill.TargetDuration,
                                    false);

                                target.AddBuffEffect(buffAmount, this.skill.TargetBuffDuration);

                                // Increase combo AOE multiples
                                if (CombatEngine.IsPlayersTurn)
                                {
                                    ++CombatEngine.Combo;
                                }
                            }
                        }
                    }

                    // Flag hit effect as applied.
                    currentHitEffect.Applied = true;
                }
                // For skills that don't have an effect on a specific frame (but have one affect when complete)
                else if (this.Skill.SkillSprite.IsPlaybackComplete && !currentHitEffect.Applied)
                {
                    damageAmount = SkillCombatAction.CalculateSkillDamage(
                        this.Combatant,
                        Skill,
                        i);
                    buffAmount = SkillCombatAction.CalculateSkillBuffEffect(
                        this.Combatant,
                        Skill,
                        i);
                    AudioManager.PlayCue(skill.ImpactCueName);

                    // Attack / Item effects
                    if (this.skill.IsOffensive)
                    {
                        damageAmount.ApplyMaximum(default(StatisticsValue));

                        // In this completion branch the damage gets no combo bonus and there is no
                        // break gain. Only living secondary targets raise the combo, and only on
                        // the player's turn.
                        skillTarget.Damage(
                            damageAmount,
                            this.Skill.TargetDuration,
                            false, (Session.Random.Next(100) <= Combatant.Statistics.Crit),
                            this.skill.StatusEffectType);

                        skillTarget.AddBuffEffect(
                            buffAmount, this.skill.TargetBuffDuration);

                        foreach (var target in CombatEngine.SecondaryTargetedCombatants)
                    {
                            // Don't damage the dead.
                            if (!target.IsDeadOrDying)
                            {
                                target.Damage(
                                    damageAmount,
                                    this.Skill.TargetDuration,
                                    false, (Session.Random.Next(100) <= Combatant.Statistics.Crit),
                                    this.skill.StatusEffectType);

                                target.AddBuffEffect(
                                    buffAmount, this.skill.TargetBuffDuration);

                                if (CombatEngine.IsPlayersTurn)
                                {
                                    ++CombatEngine.Combo;
                                }
                            }
                        }
                    }
                    else
                    {
                        damageAmount.ApplyMaximum(default(StatisticsValue));
                            skillTarget.Heal(
                            damageAmount,
                            this.Skill.TargetDuration,
                            false);

                            skillTarget.AddBuffEffect(buffAmount, this.skill.TargetBuffDuration);

                        foreach (var target in CombatEngine.SecondaryTargetedCombatants)
                    {
                            if (!target.IsDeadOrDying)
                            {
                                target.Heal(
                                    damageAmount,
                                    this.Skill.TargetDuration,
                                    false);

                                target.AddBuffEffect(buffAmount, this.skill.TargetBuffDuration);

                                if (CombatEngine.IsPlayersTurn)
                                {
                                    ++CombatEngine.Combo;
                                }
                            }
                        }
                    }

                    // Flag hit effect as applied.
                    currentHitEffect.Applied = true;
                }
            }
        }

        #region Data
        /// <summary>
        /// Melee running speed in position units per second, used for both the run in and the run
        /// back.
        /// </summary>
        private const float advanceSpeed = 1000.0f;

        /// <summary>
        /// Projectile flight speed, in the same units per second.
        /// </summary>
        private const float projectileSpeed = 600.0f;

        /// <summary>
        /// Horizontal gap a melee attacker keeps from its target when it stops.
        /// </summary>
        private readonly static Vector2 advanceOffset = new Vector2(85.0f, 0.0f);

        /// <summary>
        /// Unit vector from OriginalPosition toward the melee stopping point.
        /// </summary>
        private Vector2 advanceDirection;

        /// <summary>
        /// Distance run along advanceDirection from OriginalPosition. It grows while Advancing and
        /// shrinks while Returning.
        /// </summary>
        private float advanceDistanceCovered;

        private float totalAdvanceDistance;

        private Skill skill;

        /// <summary>
        /// Where Draw places the skill sprite: on the caster while preparing, on the moving
        /// projectile while advancing, and at the impact point while executing.
        /// </summary>
        private Vector2 skillSpritePosition;

        private Vector2 projectileDirection;

        private float projectileDistanceCovered;

        private float totalProjectileDistance;

        private SpriteEffects projectileSpriteEffect;

        /// <summary>
        /// Null when no traveling cue was found.
        /// </summary>
        private Cue projectileCue;
        #endregion

        #region Constructors
        public SkillCombatAction(Combatant combatant, Skill skill)
            : base(combatant)
        {
            if (skill == null)
            {
                throw new ArgumentNullException("skill");
            }
            this.skill = skill;
            // The action takes its adjacent-target setting from the skill.
            this.AdjacentTargets = this.skill.AdjacentTargets;
        }
        #endregion

        #region Properties
        public override bool IsOffensive
        {
            get
            {
                return this.Skill.IsOffensive;
            }
        }

        /// <summary>
        /// An action is a valid user if the combatant has enough energy to
        /// use the skill.
        /// </summary>
        public override bool IsCharacterValidUser
        {
            get
            {
                // Energy equal to the cost is enough: a cost of 10 with 10 energy is valid.
                return (Skill.EnergyCost <= this.Combatant.Statistics.Energy);
            }
        }

        /// <summary>
        /// Skills always need a target.
        /// </summary>
        public override bool IsTargetNeeded
        {
            get
            {
                return true;
            }
        }

        public Skill Skill
        {
            get
            {
                return this.skill;
            }
        }
        #endregion

        public override void GenerateCombatPriority(Random random)
        {
            // The priority is drawn from the skill's priority range using the caller's Random.
            this.CombatPriority = skill.CombatPriority.GenerateValue(random);
        }

        public override void Start()
        {
            // Auto-Target to another enemy if the player targets a dead enemy.
            if (this.Combatant is CombatantPlayer && skill.IsOffensive && (this.Target.IsDeadOrDying || this.Target is CombatantPlayer))
            {
                // Only offensive skills cast by a player combatant are retargeted. This happens
                // when the chosen target is dead or dying or is itself a player combatant, and the
                // new target is CombatEngine.FirstEnemyTarget.
                this.Target = CombatEngine.FirstEnemyTarget;
            }

            // Execute skill stuff
            Session.Hud.ActionText = this.Combatant.Character.Name + " uses " + skill.Name;

            AudioManager.PlayCue(this.skill.CreatingCueName);

            // Clearing every Applied flag lets the same Skill object fire all of its hits again on
            // this use; ApplySkill depends on this.
            skill.HitEffectList.ForEach(
                    delegate(HitEffect CurrentHitEffect)
                    {
                        CurrentHitEffect.Applied = false;
                    });

            // Sets the Skill's Level to the caster's level before base.Start runs.
            this.Skill.Level = this.Combatant.Character.CharacterLevel;
            base.Start();
        }

        public override void Update(GameTime gameTime)
        {
            var dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (skill.IsMeleeAttack)
            {
                // The equipped weapon's overlay is animated only for melee skills and only when
                // one exists.
                Weapon weapon = this.Combatant.Character.GetEquippedWeapon();
                if (weapon != null && weapon.Overlay != null)
                {
                    weapon.Overlay.UpdateAnimation(dt);
                }
            }
            // Animations advance before base.Update, so the stage logic that runs after it sees
            // this frame's animation state.
            skill.SkillSprite.UpdateAnimation(dt);
            if (skill.Overlay != null)
            {
                skill.Overlay.UpdateAnimation(dt);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // The skill sprite stops being drawn once its playback is complete.
            if (!this.skill.SkillSprite.IsPlaybackComplete)
            {
                // Only the flying projectile uses the flip chosen in StartStage.
                if (this.stage == CombatActionStage.Advancing && !this.skill.IsMeleeAttack)
                {
                    this.skill.SkillSprite.Draw(
                        spriteBatch, this.skillSpritePosition, 0.0f, this.projectileSpriteEffect);
                }
                else
                {
                    this.skill.SkillSprite.Draw(spriteBatch, this.skillSpritePosition, 0.0f);
                }

            }

            if (this.skill.Overlay != null && !this.skill.Overlay.IsPlaybackComplete)
            {
                // The overlay is drawn on the primary target whatever that target's state.
                this.skill.Overlay.Draw(spriteBatch, this.Target.Position, 0.0f);

                foreach (var target in CombatEngine.SecondaryTargetedCombatants)
                {
                    // Don't show the overlay on the dead, unless the skill is offensive
                    if (!target.IsDeadOrDying || this.Skill.IsOffensive)
                    {
                        // For offensive skills, dead or dying secondary targets still show the
                        // overlay; for other skills they do not.
                        this.skill.Overlay.Draw(spriteBatch, target.Position, 0.0f);
                    }
                }
            }

            base.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Rolls a value from the chosen hit effect's TargetEffectRange with a new Random, then
        /// scales it by one caster statistic chosen by UseAttribute. Shield, HealthPoints, Strength
        /// and the Attack case read combatant.Statistics; the other cases read
        /// combatant.CharacterStatistics. A UseAttribute value with no case returns the roll
        /// unscaled. hit_number must be a valid index into HitEffectList.
        /// </summary>
        public static StatisticsValue CalculateSkillDamage(
            Combatant combatant, Skill skill, int hit_number)
        {
            if (combatant == null)
            {
                throw new ArgumentNullException("combatant");
            }
            if (skill == null)
            {
                throw new ArgumentNullException("skill");
            }
        
            StatisticsValue damageAmount =
                skill.HitEffectList[hit_number].TargetEffectRange.GenerateFloatValue(new Random());
            switch (skill.UseAttribute)
            {
                case SkillStatistics.Attack:
                    // Attack melee skills scale by Strength, other Attack skills by Agility.
                    if (skill.IsMeleeAttack)
                    {
                        damageAmount = damageAmount * combatant.Statistics.Strength;
                    }
                    else
                    {
                        damageAmount = damageAmount * combatant.Statistics.Agility;
                    }
                    break;
                case SkillStatistics.Shield:
                    damageAmount = damageAmount * combatant.Statistics.Shield;
                    break;
                case SkillStatistics.HealthPoints:
                    damageAmount = damageAmount * combatant.Statistics.HealthPoints;
                    break;
                case SkillStatistics.Energy:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Energy;
                    break;
                case SkillStatistics.Strength:
                    damageAmount = damageAmount * combatant.Statistics.Strength;
                    break;
                case SkillStatistics.Armor:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Armor;
                    break;
                case SkillStatistics.Intelligence:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Intelligence;
                    break;
                case SkillStatistics.Crit:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Crit;
                    break;
                case SkillStatistics.Evasion:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Evasion;
                    break;
                case SkillStatistics.Initiative:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Initiative;
                    break;
                case SkillStatistics.Agility:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Agility;
                    break;
                case SkillStatistics.Deflectors:
                    damageAmount = damageAmount * combatant.CharacterStatistics.Deflectors;
                    break;
            }

            return damageAmount;
        }

        /// <summary>
        /// Chooses and scales the statistic exactly as CalculateSkillDamage does, but starts from
        /// the hit effect's TargetBuffEffectRange.
        /// </summary>
        public static StatisticsValue CalculateSkillBuffEffect(
            Combatant combatant, Skill skill, int hit_number)
        {
            if (combatant == null)
            {
                throw new ArgumentNullException("combatant");
            }
            if (skill == null)
            {
                throw new ArgumentNullException("skill");
            }

            StatisticsValue buffAmount =
                skill.HitEffectList[hit_number].TargetBuffEffectRange.GenerateFloatValue(new Random());

            switch (skill.UseAttribute)
            {
                case SkillStatistics.Attack:
                    if (skill.IsMeleeAttack)
                    {
                        buffAmount = buffAmount * combatant.Statistics.Strength;
                    }
                    else
                    {
                        buffAmount = buffAmount * combatant.Statistics.Agility;
                    }
                    break;
                case SkillStatistics.Shield:
                    buffAmount = buffAmount * combatant.Statistics.Shield;
                    break;
                case SkillStatistics.HealthPoints:
                    buffAmount = buffAmount * combatant.Statistics.HealthPoints;
                    break;
                case SkillStatistics.Energy:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Energy;
                    break;
                case SkillStatistics.Strength:
                    buffAmount = buffAmount * combatant.Statistics.Strength;
                    break;
                case SkillStatistics.Armor:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Armor;
                    break;
                case SkillStatistics.Intelligence:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Intelligence;
                    break;
                case SkillStatistics.Crit:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Crit;
                    break;
                case SkillStatistics.Evasion:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Evasion;
                    break;
                case SkillStatistics.Initiative:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Initiative;
                    break;
                case SkillStatistics.Agility:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Agility;
                    break;
                case SkillStatistics.Deflectors:
                    buffAmount = buffAmount * combatant.CharacterStatistics.Deflectors;
                    break;
            }

            return buffAmount;
        }
    }
}
