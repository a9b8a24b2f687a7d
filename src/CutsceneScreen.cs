using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    /// <summary>
    /// The cutscene screen handles drawing a cutscene until finished.  It also
    /// handles triggering events attached to dialogues in the cutscene.
    /// </summary>
    class CutsceneScreen : GameScreen
    {
        private Cutscene currentCutscene;
        private RandomCombat randomCombat;
        private MapEntry<FixedCombat> fixedCombatEntry;
        private CutsceneScreen innerCutsceneScreen;

        /// <summary>
        /// Creates a traditional cutscene screen
        /// </summary>
        /// <param name="cutscene">The cutscene to display</param>
        public CutsceneScreen(Cutscene cutscene)
        {
            currentCutscene = cutscene;
            IsPopup = true;
            MiniMap.Visible = false;

            CutsceneEngine.Initialize(currentCutscene, false);
        }

        /// <summary>
        /// Creates a cutscene screen that goes to a combat screen
        /// for a random combat encounter.
        /// </summary>
        /// <param name="cutscene">A cutscene to show before combat</param>
        /// <param name="combat">The combat encounter to use at the end of the
        /// cutscene</param>
        public CutsceneScreen(Cutscene cutscene, RandomCombat combat)
        {
            currentCutscene = cutscene;
            randomCombat = combat;
            IsPopup = true;
            CutsceneEngine.Initialize(currentCutscene, false);
        }

        public RandomCombat RandomCombat
        {
            get { return randomCombat; }
        }

        /// <summary>
        /// Creates a cutscene screen that goes to a combat screen
        /// for a fixed combat encounter that's triggered in a dialogue.
        /// The fixedCombat will have the events from the dialogue excecuted
        /// after it ends.
        /// </summary>
        /// <param name="cutscene">A cutscene to show before combat</param>
        /// <param name="combat">The combat encounter to use at the end of the
        /// cutscene</param>
        public CutsceneScreen(Cutscene cutscene, MapEntry<FixedCombat> combat,
            CutsceneScreen innerCutsceneScreen)
        {
            currentCutscene = cutscene;
            fixedCombatEntry = combat;
            IsPopup = true;
            this.innerCutsceneScreen = innerCutsceneScreen;
            CutsceneEngine.Initialize(currentCutscene, false);
        }

        public MapEntry<FixedCombat> FixedCombatEntry
        {
            get { return fixedCombatEntry; }
        }

        /// <summary>
        /// Constructor for starting a cutscene that is actually just
        /// a dialogue without a target.
        /// </summary>
        public CutsceneScreen(Dialogue dialogue)
        {
            currentCutscene = new Cutscene();
            currentCutscene.Dialogue = dialogue;
            IsPopup = true;
            MiniMap.Visible = false;

            CutsceneEngine.Initialize(currentCutscene, false);
        }

        public override void HandleInput()
        {
            base.HandleInput();

            if (currentCutscene.DialogueStack.Count > 0)
            {
                if (InputManager.IsActionTriggered(Action.MenuConfirm) ||
                    InputManager.IsActionTriggered(Action.Talk) ||
                    InputManager.IsMouseLeftButtonTriggered())
                {
                    currentCutscene.DialogueStack.Peek().SwitchToNextEntryConfirmed = true;
                }
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
            bool coveredByOtherScreen)
        {
            // A covered screen does no work at all, so dialogue events and cutscene progress pause
            // while another screen is on top.
            if (coveredByOtherScreen)
                return;

            // The inner screen is the one handed to the fixed combat; updating it here keeps its
            // dialogue moving while this screen wraps it.
            if (innerCutsceneScreen != null)
            {
                innerCutsceneScreen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }

            // A finished cutscene first starts its pending combat, then exits on a later frame
            // once the combat engine reports active, or at once when there is no combat to start.
            if (currentCutscene.Finished)
            {
                // The IsActive check stops a second encounter from starting while one already
                // runs; random combat takes precedence over a fixed one.
                if (randomCombat != null && !CombatEngine.IsActive)
                {
                    CombatEngine.StartNewCombat(randomCombat);
                }
                else if (fixedCombatEntry != null && !CombatEngine.IsActive)
                {
                    CombatEngine.StartNewCombat(fixedCombatEntry, innerCutsceneScreen);
                }

                // Because && binds tighter than ||, this reads as "no combat was requested, or
                // combat is now running", so the screen never exits before its requested combat
                // has begun.
                if (randomCombat == null && fixedCombatEntry == null || CombatEngine.IsActive)
                {
                    MiniMap.Visible = true;
                    ExitScreen();
                }
            }

            // Process the drawing of the map to match the cutscene
            Vector2 originPosition = TileEngine.MapOriginPosition;

            CutsceneEngine.Update(currentCutscene, gameTime);

            TileEngine.UpdateNpcCutscenes(originPosition, gameTime);
            TileEngine.UpdateMovingLayers(originPosition, gameTime);

            // Breadth-first walk over the cutscene and every child cutscene of its current state,
            // so events attached to nested dialogues fire as well.
            Queue<Cutscene> cutsceneQueue = new Queue<Cutscene>();
            cutsceneQueue.Enqueue(currentCutscene);

            while (cutsceneQueue.Count > 0)
            {
                Cutscene activeCutscene = cutsceneQueue.Dequeue();

                if (activeCutscene.Dialogue != null &&
                    activeCutscene.Dialogue.PreviousDialogueEntry != null)
                {
                    // Returning to the main menu does not stop the loop; the remaining checks for
                    // this frame still run after the session has ended.
                    if (activeCutscene.Dialogue.PreviousDialogueEntry.ReturnToMainMenu)
                    {
                        ExitScreen();
                        Session.EndSession();
                        ScreenManager.AddScreen(new MainMenuScreen());
                    }
                    // The jump target's name, font and entry list are copied into the running
                    // dialogue, and CurrentEntry is reset to -1, so the same dialogue object
                    // restarts at its first entry without switching screens.
                    if (activeCutscene.Dialogue.PreviousDialogueEntry.DialogueToJumpTo != null)
                    {
                        // Since we don't want to actually screenManager.ChangeScreen() due to
                        // fade out issues, instead we just load the dialogue into this cutscene context
                        activeCutscene.Dialogue.DialogueName =
                            activeCutscene.Dialogue.PreviousDialogueEntry.DialogueToJumpTo.DialogueName;
                        activeCutscene.Dialogue.DialogueFont =
                            activeCutscene.Dialogue.PreviousDialogueEntry.DialogueToJumpTo.DialogueFont;
                        activeCutscene.Dialogue.DialogueList =
                            activeCutscene.Dialogue.PreviousDialogueEntry.DialogueToJumpTo.DialogueList;
                        activeCutscene.Dialogue.Finished = false;
                        activeCutscene.Dialogue.CurrentEntry = -1;
                        // Without this the jump entry would stay the previous entry, and the
                        // jump (with the first entry's effects) would run again next frame.
                        activeCutscene.Dialogue.CurrentDialogueEntry = null;

                        activeCutscene.Dialogue.LoadContent(Session.SessionContent);
                        DialogueEngine.Initialize(activeCutscene.Dialogue);
                    }
                }

                if (activeCutscene.Dialogue != null && activeCutscene.Dialogue.CurrentDialogueEntry != null)
                {
                    // The entry point of the dialogue can have special events attached, such as entering
                    // a door, or talking to something on a map and triggering a battle
                    // This shares similarity to DialogueScreen
                    if (!String.IsNullOrEmpty(activeCutscene.Dialogue.CurrentDialogueEntry.EnterPortal))
                    {
                        // The portal path records the root cutscene, while the savepoint path
                        // below records the active one; the value decides whether background music
                        // is restored after the transition.
                        Session.MapTransitionCutscene = currentCutscene;
                        MapEntry<Portal> portalEntry = new MapEntry<Portal>();
                        // Find can return no match if no portal on the current map has this name;
                        // the entry is passed on regardless.
                        portalEntry.Content = XboxListHelper<Portal>.Find(TileEngine.Map.Portals,
                                delegate(Portal portal)
                                {
                                    return portal.Name ==
                                        activeCutscene.Dialogue.CurrentDialogueEntry.EnterPortal;
                                });
                        Session.EncounterPortal(portalEntry, true, true);
                        // Flagging the map change on the dialogue is what keeps the same entry
                        // from triggering the portal again on later frames.
                        activeCutscene.Dialogue.MapChangeInProgress = true;
                    }
                    else if (activeCutscene.Dialogue.CurrentDialogueEntry.Savepoint != null &&
                        Session.MapTransitionCutscene == null)
                    {
                        // The MapTransitionCutscene is used to determine whether
                        // to restore background music - it must be untouched
                        Session.MapTransitionCutscene = activeCutscene;

                        Session.EncounterSavepoint(
                            activeCutscene.Dialogue.CurrentDialogueEntry.Savepoint);
                    }
                    else if (activeCutscene.Dialogue.CurrentDialogueEntry.Combat != null)
                    {
                        MapEntry<FixedCombat> combatEntry = new MapEntry<FixedCombat>();
                        combatEntry.Content = activeCutscene.Dialogue.CurrentDialogueEntry.Combat;
                        // The lock and the IsActive test together allow only one combat to start,
                        // even if several dialogues request one in the same frame.
                        lock (CombatEngine.CombatSingletonLock)
                        {
                            if (!CombatEngine.IsActive)
                            {
                                CombatEngine.StartNewCombat(combatEntry, this);
                            }
                        }
                        // The screen exits even when another combat was already running and this
                        // request was dropped.
                        ExitScreen();
                        activeCutscene.Dialogue.MapChangeInProgress = true;
                    }
                }
                if (activeCutscene.CurrentState != null)
                {
                    foreach (Cutscene childCutscene in activeCutscene.CurrentState.Cutscenes)
                    {
                        cutsceneQueue.Enqueue(childCutscene);
                    }
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Draws nothing but the cutscene; as a popup, the map underneath comes from the screen
            // below.
            spriteBatch.Begin();
            CutsceneEngine.Draw(currentCutscene, ScreenManager.SpriteBatch, gameTime);
            spriteBatch.End();
        }
    }
}
