using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Runs a battle: the active players against the monsters, turns in initiative order, the
    /// actions taken in them, and the end (victory screen, flight, or the title screen when the
    /// whole party is down). Session updates and draws it while IsActive.
    /// </summary>
    static class CombatEngine
    {
        /// <summary>
        /// Seconds of pause at the start of a battle and after each turn.
        /// </summary>
        private const float turnDelay = 0.6f;

        /// <summary>
        /// Break attacks need a full gauge; the HUD draws it as 0 to 100.
        /// </summary>
        public const int FullBreakValue = 100;

        private static object combatSingletonLock = new object();
        private static List<CombatantPlayer> players = new List<CombatantPlayer>();
        private static List<CombatantMonster> monsters = new List<CombatantMonster>();
        private static List<Combatant> secondaryTargetedCombatants = new List<Combatant>();
        private static List<CombatEffect> combatEffects = new List<CombatEffect>();
        private static CutsceneScreen cutsceneScreen;
        private static bool isFixedCombat;
        private static float delay;
        private static Texture2D charSelectionRing, targetSelectionRing;

        public static object CombatSingletonLock { get { return combatSingletonLock; } }
        public static bool IsActive { get; private set; }
        public static bool IsPlayersTurn { get { return HighlightedCombatant is CombatantPlayer; } }
        public static bool IsDelaying { get { return delay > 0; } }
        public static int Combo { get; set; }
        public static Cutscene UnderneathLayer { get; private set; }
        public static Cutscene TopmostLayer { get; private set; }
        public static Texture2D CombatTexture { get; private set; }
        public static List<CombatantPlayer> Players { get { return players; } }
        public static List<CombatantMonster> Monsters { get { return monsters; } }

        /// <summary>
        /// The combatant whose turn it is.
        /// </summary>
        public static Combatant HighlightedCombatant { get; private set; }
        public static Combatant PrimaryTargetedCombatant { get; private set; }
        public static List<Combatant> SecondaryTargetedCombatants { get { return secondaryTargetedCombatants; } }

        /// <summary>
        /// The first living monster.
        /// </summary>
        public static Combatant FirstEnemyTarget { get { return monsters.Find(monster => !monster.IsDeadOrDying); } }

        private static IEnumerable<Combatant> Combatants
        {
            get
            {
                foreach (CombatantPlayer player in players)
                    yield return player;
                foreach (CombatantMonster monster in monsters)
                    yield return monster;
            }
        }

        #region Starting

        /// <summary>
        /// Starts a battle against MonsterCount monsters, each picked from the entries by weight.
        /// </summary>
        public static void StartNewCombat(RandomCombat randomCombat)
        {
            LoadCombatContent();
            int totalWeight = 0;
            foreach (WeightedContentEntry<Monster> entry in randomCombat.Entries)
                totalWeight += entry.Weight;
            List<Monster> chosen = new List<Monster>();
            for (int count = randomCombat.MonsterCount.GenerateValue(Session.Random); count > 0; count--)
            {
                int roll = Session.Random.Next(totalWeight);
                WeightedContentEntry<Monster> entry = randomCombat.Entries.Find(e => (roll -= e.Weight) < 0);
                chosen.Add(entry.Content);
            }
            Start(chosen, null, false);
        }

        public static void StartNewCombat(MapEntry<FixedCombat> fixedCombatEntry)
        {
            StartNewCombat(fixedCombatEntry, null);
        }

        /// <summary>
        /// Starts a battle against every monster of the fixed combat (Count of each entry); after
        /// a victory the cutscene screen, if any, is shown again.
        /// </summary>
        public static void StartNewCombat(MapEntry<FixedCombat> fixedCombatEntry, CutsceneScreen cutsceneScreen)
        {
            LoadCombatContent();
            fixedCombatEntry.Content.LoadContent(Session.CombatContent);
            List<Monster> chosen = new List<Monster>();
            foreach (ContentEntry<Monster> entry in fixedCombatEntry.Content.Entries)
                for (int i = 0; i < entry.Count; i++)
                    chosen.Add(entry.Content);
            Start(chosen, cutsceneScreen, true);
        }

        /// <summary>
        /// The combat preloader of the map fills CombatContent before the battle reads from it. The
        /// game thread cannot wait for a preloader, which hands it its textures, so a running one is
        /// stopped and the combat content is loaded here; what it had loaded is already there.
        /// </summary>
        private static void LoadCombatContent()
        {
            Thread preloader;
            lock (Session.PreloaderLock)
                Session.Preloader.TryGetValue(Session.CombatContent, out preloader);
            if (preloader != null)
                Session.StopPreloader(preloader);
            Session.loadCombatDelegate();
        }

        private static void Start(List<Monster> chosenMonsters, CutsceneScreen screen, bool fixedCombat)
        {
            ContentManager content = Session.CombatContent;
            CombatTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(Path.Combine("Textures\\Maps\\Combat", TileEngine.Map.CombatTextureName), content));
            charSelectionRing = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Combat\\CharSelectionRing", content));
            targetSelectionRing = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Combat\\TargetSelectionRing", content));
            UnderneathLayer = LoadLayer(TileEngine.Map.CombatUnderneathLayerName);
            TopmostLayer = LoadLayer(TileEngine.Map.CombatTopmostLayerName);

            List<Combatant> combatants = new List<Combatant>();
            foreach (Player player in Session.Party.ActivePlayers)
                combatants.Add(new CombatantPlayer(player));
            foreach (Monster monster in chosenMonsters)
                combatants.Add(new CombatantMonster((Monster)monster.Clone()));
            Begin(combatants);
            cutsceneScreen = screen;
            isFixedCombat = fixedCombat;
            Session.DistanceCoveredSinceCombat = 0;
            AudioManager.PushMusic("Combat");
        }

        private static Cutscene LoadLayer(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            ContentManager content = Session.CombatContent;
            Cutscene layer = content.Load<Cutscene>(Localization.GetLocalizedAssetName(Path.Combine("Cutscenes", name), content));
            layer.LoadContent(content);
            layer = layer.Clone() as Cutscene;
            CutsceneEngine.Initialize(layer, true);
            return layer;
        }

        /// <summary>
        /// Places the players on the right and the monsters on the left (a second column past
        /// three) and starts the first round after a short pause.
        /// </summary>
        public static void Begin(List<Combatant> combatants)
        {
            players.Clear();
            monsters.Clear();
            secondaryTargetedCombatants.Clear();
            combatEffects.Clear();
            foreach (Combatant combatant in combatants)
            {
                int i = combatant is CombatantPlayer ? players.Count : monsters.Count;
                combatant.OriginalPosition = combatant is CombatantPlayer ?
                    new Vector2(920 + 50 * i, 150 + 110 * i) : new Vector2(400 - 70 * (i % 3) - 160 * (i / 3), 140 + 100 * (i % 3));
                combatant.Position = combatant.OriginalPosition;
                combatant.CombatSprite.PlayAnimation("Combat-Idle");
                if (combatant is CombatantPlayer)
                    players.Add((CombatantPlayer)combatant);
                else
                    monsters.Add((CombatantMonster)combatant);
            }
            Session.Hud.players = players;
            Session.Hud.monsters = monsters;
            Combo = 0;
            HighlightedCombatant = null;
            PrimaryTargetedCombatant = null;
            StartRound();
            delay = turnDelay;
            IsActive = true;
        }

        #endregion

        #region Turns

        /// <summary>
        /// A new round: everyone gets a turn again, with two attacks for a combatant at least twice
        /// as quick as the slowest living one.
        /// </summary>
        private static void StartRound()
        {
            float slowest = float.MaxValue;
            foreach (Combatant combatant in Combatants)
                if (!combatant.IsDeadOrDying && combatant.CharacterStatistics.Initiative > 0)
                    slowest = Math.Min(slowest, combatant.CharacterStatistics.Initiative);
            foreach (Combatant combatant in Combatants)
            {
                combatant.IsTurnTaken = false;
                combatant.AttacksTaken = 0;
                combatant.AttacksAvailable = combatant.CharacterStatistics.Initiative >= 2 * slowest ? 2 : 1;
            }
        }

        /// <summary>
        /// The living combatant with the highest initiative whose turn is not taken; on a tie the
        /// player, as on the HUD's turn strip. Null when the round is over.
        /// </summary>
        public static Combatant NextCombatant()
        {
            Combatant next = null;
            foreach (Combatant combatant in Combatants)
                if (!combatant.IsDeadOrDying && !combatant.IsTurnTaken &&
                    (next == null || combatant.CharacterStatistics.Initiative > next.CharacterStatistics.Initiative))
                    next = combatant;
            return next;
        }

        public static void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (Combatant combatant in Combatants)
                combatant.CombatSprite.UpdateAnimation(elapsed);
            foreach (CombatEffect effect in combatEffects)
                effect.Update(elapsed);
            combatEffects.RemoveAll(effect => effect.IsRiseComplete);
            if (UnderneathLayer != null)
                CutsceneEngine.Update(UnderneathLayer, gameTime);
            if (TopmostLayer != null)
                CutsceneEngine.Update(TopmostLayer, gameTime);
            Session.Party.BreakValue = Math.Min(Session.Party.BreakValue, FullBreakValue);

            if (delay > 0)
            {
                delay -= elapsed;
                return;
            }
            if (monsters.TrueForAll(monster => monster.IsDeadOrDying))
            {
                EndCombat(true);
                return;
            }
            if (players.TrueForAll(player => player.IsDeadOrDying))
            {
                // The session ends behind a loading screen, so the map screen stops using the
                // session first; the title screen is added on the game thread once it has ended.
                ScreenManager screenManager = Session.ScreenManager;
                EndCombat(false);
                LoadingScreen.Load(screenManager, Session.EndSession, () => screenManager.AddScreen(new MainMenuScreen()));
                return;
            }

            if (HighlightedCombatant == null)
            {
                HighlightedCombatant = NextCombatant();
                if (HighlightedCombatant == null)
                {
                    StartRound();
                    return;
                }
                if (HighlightedCombatant.AttacksTaken == 0)
                {
                    // Damage over time may end the combatant, and stasis holds it for the turn.
                    bool isHeld = HighlightedCombatant.DoTStatistics.EntryWithStatusEffectExists(StatusEffectType.Stasis);
                    HighlightedCombatant.StartTurn();
                    if (HighlightedCombatant.IsDeadOrDying || isHeld)
                    {
                        HighlightedCombatant.AttacksTaken = HighlightedCombatant.AttacksAvailable - 1;
                        EndTurn();
                        return;
                    }
                }
            }

            Combatant actor = HighlightedCombatant;
            if (actor.CombatAction == null)
            {
                if (IsPlayersTurn)
                    Session.Hud.Update();
                else
                    ChooseMonsterAction(actor);
                if (!IsActive || actor.CombatAction == null)
                    return;
            }

            CombatAction action = actor.CombatAction;
            if (action.Stage == CombatActionStage.NotStarted)
            {
                action.Start();
                FindTargets(action);
            }
            action.Update(gameTime);
            if (action.IsComplete)
                EndTurn();
        }

        /// <summary>
        /// The action's target, and as secondary targets those on its side within AdjacentTargets
        /// places of it.
        /// </summary>
        private static void FindTargets(CombatAction action)
        {
            PrimaryTargetedCombatant = action.Target;
            secondaryTargetedCombatants.Clear();
            List<Combatant> side = action.Target is CombatantPlayer ?
                players.ConvertAll<Combatant>(player => player) : monsters.ConvertAll<Combatant>(monster => monster);
            int index = side.IndexOf(action.Target);
            for (int i = 0; i < side.Count; i++)
                if (i != index && Math.Abs(i - index) <= action.AdjacentTargets)
                    secondaryTargetedCombatants.Add(side[i]);
        }

        /// <summary>
        /// Of a plain attack and the monster's skills it has the energy for, the one with the
        /// highest rolled priority; offensive ones on a random living player.
        /// </summary>
        private static void ChooseMonsterAction(Combatant monster)
        {
            List<CombatAction> actions = new List<CombatAction> { new MeleeCombatAction(monster) };
            foreach (Skill skill in monster.Character.Skills)
                actions.Add(new SkillCombatAction(monster, skill));
            CombatAction chosen = null;
            foreach (CombatAction action in actions)
            {
                if (!action.IsCharacterValidUser)
                    continue;
                action.GenerateCombatPriority(Session.Random);
                if (chosen == null || action.CombatPriority > chosen.CombatPriority)
                    chosen = action;
            }
            List<CombatantPlayer> living = players.FindAll(player => !player.IsDeadOrDying);
            chosen.Target = chosen.IsOffensive ? living[Session.Random.Next(living.Count)] : monster;
            monster.CombatAction = chosen;
        }

        private static void EndTurn()
        {
            Combatant actor = HighlightedCombatant;
            actor.CombatAction = null;
            actor.AttacksTaken++;
            actor.IsTurnTaken = actor.AttacksTaken >= actor.AttacksAvailable;
            HighlightedCombatant = null;
            PrimaryTargetedCombatant = null;
            secondaryTargetedCombatants.Clear();
            delay = turnDelay;
        }

        /// <summary>
        /// A break attack, once the gauge is full: the player's attack hits every monster,
        /// passing armor and shields, and empties the gauge.
        /// </summary>
        public static void StartBreakAttack()
        {
            if (Session.Party.BreakValue < FullBreakValue)
            {
                Session.Hud.ActionText = "The break gauge is not full";
                return;
            }
            Session.Party.BreakValue = 0;
            HighlightedCombatant.CombatAction = new MeleeCombatAction(HighlightedCombatant)
            {
                IsBreakAttack = true,
                AdjacentTargets = monsters.Count,
                Target = FirstEnemyTarget,
            };
        }

        /// <summary>
        /// Flight succeeds with the party's share of all living combatants' initiative; a failed
        /// attempt takes the turn. There is no fleeing from a fixed combat.
        /// </summary>
        public static void AttemptFlee()
        {
            if (isFixedCombat)
            {
                Session.Hud.ActionText = "There is no escape from this battle";
                return;
            }
            float partyInitiative = 0, allInitiative = 0;
            foreach (Combatant combatant in Combatants)
            {
                if (combatant.IsDeadOrDying)
                    continue;
                allInitiative += combatant.CharacterStatistics.Initiative;
                if (combatant is CombatantPlayer)
                    partyInitiative += combatant.CharacterStatistics.Initiative;
            }
            if (Session.Random.NextDouble() * allInitiative < partyInitiative)
                EndCombat(false);
            else
            {
                Session.Hud.ActionText = "Could not escape";
                EndTurn();
            }
        }

        #endregion

        #region Ending

        /// <summary>
        /// Counts the kills and leaves the battle; a victory hands out the monsters' experience,
        /// credits and gear drops (a drop's weight is its chance in percent) on a victory screen.
        /// </summary>
        private static void EndCombat(bool victory)
        {
            int experience = 0, credits = 0;
            List<Gear> gear = new List<Gear>();
            foreach (CombatantMonster monster in monsters)
            {
                if (!monster.IsDeadOrDying)
                    continue;
                int kills;
                Session.Party.MonsterKills.TryGetValue(monster.Monster.Name, out kills);
                Session.Party.MonsterKills[monster.Monster.Name] = kills + 1;
                experience += monster.Monster.ExperienceReward;
                credits += monster.Monster.CreditReward;
                foreach (WeightedContentEntry<Gear> drop in monster.Monster.GearDrops)
                    if (Session.Random.Next(100) < drop.Weight)
                        gear.Add(LoadGear(drop.ContentName));
            }
            foreach (CombatantPlayer player in players)
                player.CombatSprite.PlayAnimation("Combat-Idle");
            IsActive = false;
            HighlightedCombatant = null;
            Session.Hud.Reset();
            AudioManager.PopMusic();
            if (victory)
                Session.ScreenManager.AddScreen(new VictoryScreen(experience, credits, gear, cutsceneScreen));
            cutsceneScreen = null;
        }

        /// <summary>
        /// Gear given to the party lives in the session's content, as the inventory's other gear.
        /// </summary>
        private static Gear LoadGear(string contentName)
        {
            string assetName = Path.Combine("Gear", contentName);
            Gear gear = Session.SessionContent.Load<Gear>(assetName);
            gear.AssetName = assetName;
            gear.LoadContent(Session.SessionContent);
            gear.LoadMapContent(Session.SessionContent);
            return gear;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Rising damage and healing text over the combatant hit.
        /// </summary>
        public static void AddCombatEffect(Combatant combatant, string text, Color color)
        {
            Vector2 top = combatant.Position - combatant.CombatSprite.SourceOffset;
            CombatEffect effect = new CombatEffect { Font = Fonts.DamageFont, Color = color, Text = text };
            effect.OriginalPosition = new Vector2(top.X + combatant.CombatSprite.FrameDimensions.X / 2, top.Y);
            effect.Update(0);
            combatEffects.Add(effect);
        }

        /// <summary>
        /// Draws inside Session's back-to-front batch: lower combatants in front, the selection
        /// ring of the combatant whose turn it is and the target rings just behind them, fallen
        /// monsters not at all, then the running action and the rising text.
        /// </summary>
        public static void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Session.ScreenManager.SpriteBatch;
            foreach (Combatant combatant in Combatants)
            {
                if (combatant is CombatantMonster && combatant.IsDeadOrDying)
                    continue;
                AnimatingSprite sprite = combatant.CombatSprite;
                Vector2 top = combatant.Position - sprite.SourceOffset;
                float depth = MathHelper.Clamp(1f - (top.Y + sprite.FrameDimensions.Y) / TileEngine.Viewport.Height, 0.1f, 0.98f);
                sprite.Draw(spriteBatch, combatant.Position, depth);
                Texture2D ring = combatant == HighlightedCombatant ? charSelectionRing :
                    combatant == PrimaryTargetedCombatant || secondaryTargetedCombatants.Contains(combatant) ? targetSelectionRing : null;
                if (ring != null)
                    spriteBatch.Draw(ring, new Vector2(top.X + (sprite.FrameDimensions.X - ring.Width) / 2, top.Y + sprite.FrameDimensions.Y - ring.Height / 2),
                        null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, depth + 0.01f);
            }
            if (HighlightedCombatant != null && HighlightedCombatant.CombatAction != null &&
                HighlightedCombatant.CombatAction.Stage != CombatActionStage.NotStarted)
                HighlightedCombatant.CombatAction.Draw(gameTime, spriteBatch);
            foreach (CombatEffect effect in combatEffects)
                effect.Draw(spriteBatch);
        }

        #endregion
    }
}
