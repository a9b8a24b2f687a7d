/*
 * Keeps one live game session behind a static singleton, and the rest of the game reaches it
 * through static members that mostly return null, zero or -1 once it has ended. StartNewSession
 * and LoadSession end any previous session, build a new instance with its own content managers,
 * then call ChangeMap. ChangeMap's loading step stops the running preloaders, loads the map with
 * an out-of-memory fallback and replays recorded removals through ModifyMap. Its post-loading step
 * starts new combat and crafting preloaders, keyed by the manager each one fills. Facing and
 * distance helpers pick what the party leader reaches, and the Encounter methods turn that into
 * screens or map changes.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Xna = Microsoft.Xna.Framework;
using Content = Microsoft.Xna.Framework.Content;
using Graphics = Microsoft.Xna.Framework.Graphics;
using GamerServices = Microsoft.Xna.Framework.GamerServices;
using Storage = Microsoft.Xna.Framework.Storage;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Only the private constructor creates instances, and it is called from StartNewSession and
    /// LoadSession, each of which calls EndSession first. The static field therefore holds at most
    /// one session at a time, and all instance state is reached through it.
    /// </summary>
    class Session
    {
        #region Fields

        /// <summary>
        /// Null between EndSession and the next StartNewSession or LoadSession. Most static getters
        /// test it, but DistanceCoveredSinceCombat, the CombatContent and PlayerCombatContent
        /// setters, UpdateTimePlayed and Draw use it directly, so they need an active session.
        /// </summary>
        private static Session singleton;

        private ContentManager sessionContent;
        private Party party;
        /// <summary>
        /// Taken around every read and write of the preloader dictionary in ChangeMap's loading and
        /// post-loading steps and in EndSession, so that a thread's registration and its start
        /// happen together.
        /// </summary>
        public static object PreloaderLock = new object();
        /// <summary>
        /// Maps a content manager to the thread filling it. postLoading overwrites the entries for
        /// CombatContent and CraftingMenuContent on every map change. The out-of-memory handler in
        /// ChangeMap removes an entry before unloading that manager.
        /// </summary>
        private Dictionary<ContentManager, Thread> preloader = new Dictionary<ContentManager, Thread>();

        /// <summary>
        /// Separate managers, so each group of assets can be released with its own Unload.
        /// MainMenuContent belongs to the screen manager and is not owned here.
        /// </summary>
        private ContentManager menuContent, craftingMenuContent, combatContent, 
            playerCombatContent, mapContent, previousMapContent;
        /// <summary>
        /// CheckForRandomCombat compares it against a RandomCombat's MinimumDistance and
        /// MaximumDistance. The class only reads it, through the property, which needs an active
        /// session.
        /// </summary>
        private float distanceCoveredSinceCombat;
        /// <summary>
        /// Loaded once per session by the constructor into sessionContent. CheckForRandomCombat
        /// clones it for each CutsceneScreen, so every screen gets its own copy of the transition.
        /// </summary>
        private static Cutscene combatTransition;

        private ScreenManager screenManager;
        private GameplayScreen gameplayScreen;
        private Hud hud;
        private MenuComponent onScreenMenuComponent;

        /// <summary>
        /// Stays 0 for a new session and is set from the save by LoadSession. The TimesGameFinished
        /// getter reports -1 when no session exists.
        /// </summary>
        private int timesGameFinished;

        /// <summary>
        /// Each removal list records map assets taken out during play. ModifyMap replays them on
        /// every map load, SaveSession writes them out, and LoadSession replaces them with the
        /// lists from the save.
        /// </summary>
        private List<RemovedMapChestSaveData> removedMapChests = new List<RemovedMapChestSaveData>();
        private List<RemovedMapAssetSaveData> removedNpcs = new List<RemovedMapAssetSaveData>();
        private List<RemovedMapAssetSaveData> removedDialogueEvents = new List<RemovedMapAssetSaveData>();
        private List<RemovedMapAssetSaveData> removedCutsceneEvents = new List<RemovedMapAssetSaveData>();
        /// <summary>
        /// Marked in ChangeMap the first time a map's asset name is loaded. It decides both the
        /// first-enter cutscene and the extra SetMap flag.
        /// </summary>
        private List<string> mapsAlreadyEntered = new List<string>();
        private List<NpcPlayerPositionSaveData> previousNpcPositions = new List<NpcPlayerPositionSaveData>();

        /// <summary>
        /// UpdateTimePlayed adds to it. SaveSession stores it as whole hours, minutes and seconds,
        /// so fractions of a second are dropped. Example: 26h 3m 4.7s is saved as 26, 3, 4 and
        /// restored by LoadSession as TimeSpan(26, 3, 4).
        /// </summary>
        private TimeSpan timePlayed = new TimeSpan();

        /// <summary>
        /// Used as it stands by StartNewSession; LoadSession overwrites it with the mode passed in.
        /// </summary>
        private GameMode gameMode = new GameMode("Normal", 1, 1, 1, 1);

        #region Related to savepointing
        /// <summary>
        /// State shared between SaveSession and its storage callback openContainer, and between
        /// EncounterSavepoint or LoadGame and the GetDevice selector callback. A savegame left
        /// non-null after the callback marks a failed write.
        /// </summary>
        private StorageContainer container;
        private SaveGameData savegame;
        private bool savingFinished;
        private string filename;
        private StorageDevice storageDevice;
        /// <summary>
        /// Set by EncounterSavepoint and cleared by LoadGame. GetDevice uses it to choose between a
        /// save menu bound to this savepoint and a plain load menu, then clears it.
        /// </summary>
        private SavepointEntry spEntry;
        /// <summary>
        /// Runs on a preloader thread after the new map is set, because it reads TileEngine.Map's
        /// RandomCombat, combat texture and layer names. It creates the combat managers if they are
        /// null; those setters need an active session.
        /// </summary>
        public static LoadingScreen.VoidDelegate loadCombatDelegate = () => {
            OnScreenLogger.Logger.Log("Loading combat content (LoadCombatDelegate)");
            if (CombatContent == null)
                CombatContent = new ContentManager(ScreenManager.Game.Services, ScreenManager.Game.Content.RootDirectory);
            if (PlayerCombatContent == null)
                PlayerCombatContent = new ContentManager(ScreenManager.Game.Services, ScreenManager.Game.Content.RootDirectory);

            // Managers released, one per out-of-memory failure, in this order before the whole
            // load is tried again.
            ContentManager[] contents = { ScreenManager.MainMenuContent, PreviousMapContent, MenuContent };
            // Every attempt restarts from the inactive-player unload. Example: an
            // OutOfMemoryException in the first pass unloads MainMenuContent, the second pass
            // starts over, and success there reaches the break. After three failures the loop ends
            // with content only partly loaded and throws nothing.
            for (int i = 0; i < contents.Length; i++) {
                try {
                    // Unload combat-relevant content for players who are not on the active party.
                    for (int a = 0; a < Party.InactivePlayers.Count; a++) {
                        // Inactive players keep their own CombatContent managers, and these are
                        // emptied on every pass, not only the first.
                        Party.InactivePlayers[a].CombatContent.Unload();
                    }


                    // Load combat-relevant content for players on the active party.
                    foreach (Player p in Party.ActivePlayers) {
                        p.LoadCombatContent(p.CombatContent);
                        // Stop requests are honoured only at these checks, between units of work,
                        // so a stop lands after the player, monster or inventory batch in
                        // progress.
                        if (PreloaderStopped) return;
                    }


                    foreach (WeightedContentEntry<Monster> entry in TileEngine.Map.RandomCombat.Entries) {
                        entry.Content.LoadContent(CombatContent);
                        entry.Content.LoadCombatContent(CombatContent);
                        // Set on every monster template in the map's random-combat table each time
                        // the preloader runs.
                        entry.Content.CharacterLevel = GameMode.LevelModifier;
                        if (PreloaderStopped) return;
                    }
                    // Load textures and special content.
                    CombatContent.Load<Xna.Graphics.Texture2D>(Localization.GetLocalizedAssetName(Path.Combine("Textures\\Maps\\Combat", TileEngine.Map.CombatTextureName), CombatContent));
                    // Gear combat assets go to PlayerCombatContent, so ChangeMap's unload of
                    // CombatContent leaves them loaded.
                    foreach (ContentEntry<Gear> item in Party.Inventory)
                        item.Content.LoadCombatContent(PlayerCombatContent);
                    if (PreloaderStopped) return;
                    CombatContent.Load<Xna.Graphics.Texture2D>(Localization.GetLocalizedAssetName("Textures\\Combat\\CharSelectionRing", CombatContent));
                    CombatContent.Load<Xna.Graphics.Texture2D>(Localization.GetLocalizedAssetName("Textures\\Combat\\TargetSelectionRing", CombatContent));

                    // Load cutscene content for combat
                    if (!string.IsNullOrEmpty(TileEngine.Map.CombatTopmostLayerName)) {
                        Cutscene c = CombatContent.Load<Cutscene>(Localization.GetLocalizedAssetName(Path.Combine("Cutscenes", TileEngine.Map.CombatTopmostLayerName), CombatContent));
                        c.AssetName = Path.Combine("Cutscenes", TileEngine.Map.CombatTopmostLayerName);
                        c.LoadContent(CombatContent);
                    }
                    if (!string.IsNullOrEmpty(TileEngine.Map.CombatUnderneathLayerName)) {
                        Cutscene c = CombatContent.Load<Cutscene>(Localization.GetLocalizedAssetName(Path.Combine("Cutscenes", TileEngine.Map.CombatUnderneathLayerName), CombatContent));
                        c.AssetName = Path.Combine("Cutscenes", TileEngine.Map.CombatUnderneathLayerName);
                        c.LoadContent(CombatContent);
                    }

                } catch (OutOfMemoryException) {
                    // XNA's ContentManager caches assets by name until Unload, so the retry's
                    // loads of names already loaded in this attempt return the cached objects.
                    contents[i].Unload();
                    switch (i) {
                        case 0:
                            OnScreenLogger.Logger.Log("Out of memory, unloading MainMenuContent");
                            break;
                        case 1:
                            OnScreenLogger.Logger.Log("Out of memory, unloading PreviousMapContent");
                            break;
                        case 2:
                            OnScreenLogger.Logger.Log("Out of memory, unloading MenuContent");
                            break;
                    }
                    continue;
                }
                // Reached only when a whole pass finished without running out of memory.
                break;


            }
            // An early return on PreloaderStopped skips this log line.
            OnScreenLogger.Logger.Log("LoadCombatDelegate is exiting...");
        };

        /// <summary>
        /// Builds a throwaway CraftingMenu only to run LoadScreenContent on a preloader thread. The
        /// menu object itself is not kept.
        /// </summary>
        static LoadingScreen.VoidDelegate loadCraftingScreenDelegate = () => {
            CraftingMenu menu = new CraftingMenu();
            menu.LoadScreenContent();
        };

        /// <summary>
        /// Empty as initialized. Because it is public and static it can be reassigned. ChangeMap
        /// invokes it on a new thread on each map change and neither stores nor joins that thread.
        /// </summary>
        public static LoadingScreen.VoidDelegate loadPartyContent = () => {
        };

        /// <summary>
        /// The preloaders asked to stop. A preloader hands its textures to the game thread, so the
        /// game thread never waits for one: stopping only asks. The combat preloader ends at its
        /// next check of PreloaderStopped, after the part it is loading; the short crafting one
        /// runs to its end. A thread that may wait (a loading screen's, or the preloader that
        /// replaces it) joins a preloader once it is stopped.
        /// </summary>
        private static readonly List<Thread> stoppedPreloaders = new List<Thread>();

        /// <summary>
        /// Dead threads are pruned here and only here, so the list holds just threads still running
        /// or not yet finished. Adding a thread twice is harmless, because PreloaderStopped only
        /// asks Contains.
        /// </summary>
        public static void StopPreloader(Thread preloader)
        {
            lock (stoppedPreloaders) {
                stoppedPreloaders.RemoveAll(t => !t.IsAlive);
                stoppedPreloaders.Add(preloader);
            }
        }

        /// <summary>
        /// Whether the preloader running on this thread has been asked to stop.
        /// </summary>
        private static bool PreloaderStopped
        {
            // Compares against the calling thread, so it is true only inside a preloader that
            // StopPreloader was called for.
            get { lock (stoppedPreloaders) return stoppedPreloaders.Contains(Thread.CurrentThread); }
        }

        /// <summary>
        /// A preloader thread. It first waits for the stopped preloader it replaces, if any, so two
        /// never fill one content manager; once stopped, whatever it meets (the session it loads
        /// for may be gone) ends it quietly.
        /// </summary>
        public static Thread NewPreloader(LoadingScreen.VoidDelegate method, Thread replaced)
        {
            // The thread is returned unstarted; ChangeMap starts it in postLoading. The filter is
            // evaluated when the exception is thrown, so it catches errors only from a stopped
            // preloader. Errors from a running one are not caught on this thread.
            return new Thread(() => {
                try {
                    if (replaced != null)
                        replaced.Join();
                    method();
                } catch (Exception) when (PreloaderStopped) {
                }
            });
        }
        #endregion
        #endregion

        #region Static properties
        /// <summary>
        /// Each content getter yields null when no session exists. Callers that pass the result to
        /// a Dictionary must check it first, because Dictionary rejects null keys.
        /// </summary>
        public static Content.ContentManager SessionContent
        {
            get { return singleton != null ? singleton.sessionContent : null; }
        }
        public static Party Party
        {
            get { return singleton != null ? singleton.party : null; }
        }
        public static Dictionary<ContentManager, Thread> Preloader
        {
            get { return singleton != null ? singleton.preloader : null; }
        }
        public static Content.ContentManager MenuContent
        {
            get { return singleton != null ? singleton.menuContent : null; }
        }
        public static Content.ContentManager CraftingMenuContent
        {
            get { return singleton != null ? singleton.craftingMenuContent : null; }
        }
        /// <summary>
        /// The setter dereferences singleton without a check. loadCombatDelegate calls it only when
        /// the getter returned null.
        /// </summary>
        public static Content.ContentManager CombatContent
        {
            get { return singleton != null ? singleton.combatContent : null; }
            set { singleton.combatContent = value; }
        }
        public static Content.ContentManager PlayerCombatContent
        {
            get { return singleton != null ? singleton.playerCombatContent : null; }
            set { singleton.playerCombatContent = value; }
        }
        public static Content.ContentManager MapContent
        {
            get { return singleton != null ? singleton.mapContent : null; }
        }
        public static Content.ContentManager PreviousMapContent
        {
            get { return singleton != null ? singleton.previousMapContent : null; }
        }
        public static float DistanceCoveredSinceCombat
        {
            get { return singleton.distanceCoveredSinceCombat; }
            set { singleton.distanceCoveredSinceCombat = value; }
        }
        public static LoadingScreen.VoidDelegate LoadCraftingScreenDelegate
        {
            get { return loadCraftingScreenDelegate; }
        }
        /// <summary>
        /// Consumed once by ChangeMap: loaded into MapContent before the map, then cleared.
        /// GetDevice also inspects its dialogue.
        /// </summary>
        public static Cutscene MapTransitionCutscene { get; set; }
        #endregion

        #region Screen switching
        /// <summary>
        /// Shorthand that never teleports.
        /// </summary>
        public static void ChangeMap(string contentName, Portal originalPortal, bool displayLoadingScreen) {
            ChangeMap(contentName, originalPortal, false, displayLoadingScreen);
        }
        /// <summary>
        /// Displays a loading screen, and then enters a new map
        /// </summary>
        /// <param name="contentName">Map content name</param>
        /// <param name="displayLoadingScreen">Whether a loading screen should be displayed</param>
        public static void ChangeMap(string contentName, Portal originalPortal, bool teleport, bool displayLoadingScreen)
        {
            // Created now but started only in postLoading, after TileEngine has the new map,
            // because the combat delegate reads that map's data.
            Thread loadCombatThread = NewPreloader(loadCombatDelegate, null);
            Thread loadCraftingMenuThread = NewPreloader(loadCraftingScreenDelegate, null);
            LoadingScreen.VoidDelegate loading = () => {
                // The crafting and combat preloaders are stopped and waited for (on the loading
                // screen's thread) before combatContent is unloaded below, so no loader thread is
                // still filling a manager while it is emptied.
                // ThreadStateException is swallowed for threads that were never started or have
                // already stopped.
                lock (PreloaderLock) {
                    // CraftingMenuContent always comes from the constructor and is never null.
                    // CombatContent is null-tested below because ContainsKey throws on a null key.
                    // Entries stay in the dictionary until postLoading overwrites their keys.
                    if (Preloader.ContainsKey(CraftingMenuContent)) {
                        Thread t = Preloader[CraftingMenuContent];
                        if (t != null) {
                            try {
                                StopPreloader(t);
                                t.Join();
                            } catch (ThreadStateException) { }
                        }
                    }
                    // Started and left running. The map load below does not wait for it.
                    Thread loadPartyContentThread = new Thread(loadPartyContent.Invoke);
                    loadPartyContentThread.Start();
                    if (CombatContent != null && Preloader.ContainsKey(CombatContent)) {
                        Thread t = Preloader[CombatContent];
                        if (t != null) {
                            try {
                                StopPreloader(t);
                                t.Join();
                            } catch (ThreadStateException) { }
                        }
                    }
                }
                // Normalizes the name to sit under Maps. Example: "Town" becomes "Maps\Town" with
                // the Windows separator, and "Maps\Town" is left as it is.
                string realContentName = contentName;
                if (!realContentName.StartsWith(@"Maps\") && !realContentName.StartsWith("Maps" + Path.DirectorySeparatorChar))
                    realContentName = Path.Combine("Maps", realContentName);

                // Re-entering the current map only moves the party to the portal, or to null when
                // no portal was given. The return leaves this delegate only, so postLoading still
                // runs and restarts both preloaders.
                if (TileEngine.Map != null && TileEngine.Map.AssetName.Equals(realContentName, StringComparison.OrdinalIgnoreCase)) {
                    TileEngine.SetMap(
                        TileEngine.Map,
                        originalPortal == null ? null : TileEngine.Map.FindPortal(originalPortal.DestinationMapPortalName),
                        teleport
                        );
                    return;
                }


                if (TileEngine.Map != null) {
                    // The leader is taken out before the old map's NPC positions are stored, and
                    // re-added to the new map after SetMap.
                    TileEngine.Map.NpcPositions.Remove(TileEngine.PartyLeaderPosition);
                }
                // Records the outgoing map's NPCs before its content is dropped. StoreNpcPositions
                // returns at once for a null map.
                singleton.StoreNpcPositions(TileEngine.Map);
                if (singleton.combatContent != null) {
                    OnScreenLogger.Logger.Log("Unloading Combat-content (ChangeMap)");
                    // Runs after the combat preloader was stopped and joined above, so nothing is
                    // still loading into this manager.
                    singleton.combatContent.Unload();
                }
                OnScreenLogger.Logger.Log("Loading map content", Xna.Color.Green);
                ContentManager[] contents = {
				                                /* All content-managers to unload, listed in order from which they
				                                 * will be TRIED unloaded from (if memory is lacking when loading
				                                 * a new map). */
				                                singleton.screenManager.MainMenuContent,
												singleton.combatContent,
												singleton.menuContent,
				                                singleton.previousMapContent,
				                                singleton.playerCombatContent,
				                            };
                Map map = null;
                // Each attempt empties MapContent and loads the map, transition cutscene and HUD
                // again. There are five managers, so at most five attempts are made; if all five
                // fail, map stays null and the throw below fires.
                for (int i = 0; i < contents.Length; i++) {
                    // Load the map.
                    try {
                        MapContent.Unload();
                        if (MapTransitionCutscene != null) {
                            MapTransitionCutscene.LoadContent(MapContent, SessionContent);
                            MapTransitionCutscene = null;
                        }
                        Map loadedMap = MapContent.Load<Map>(realContentName);
                        loadedMap.AssetName = realContentName;
                        loadedMap.LoadContent(MapContent, SessionContent);
                        // ModifyMap and SetMap work on the object returned by Clone, not the
                        // instance that MapContent.Load returned.
                        map = loadedMap.Clone() as Map;
                        // HUD assets live in MapContent, so the Unload at the start of each map
                        // change drops them and they are loaded again here.
                        singleton.hud.LoadContent(MapContent);
                    } catch (OutOfMemoryException) {
                        /* OOM-Loop: What will happen here is that "contents" will be cycled through, 
                         * starting with the MainMenuContent, and if after all have been unloaded, but memory
                         * is *still* lacking, the program is definitely going to crash. */
                        lock (PreloaderLock) {
                            // Unlike the stop above, this one also removes the dictionary entry,
                            // because the manager is about to be emptied.
                            if (Preloader.ContainsKey(contents[i])) {
                                Thread t = Preloader[contents[i]];
                                if (t != null) {
                                    try {
                                        StopPreloader(t);
                                        t.Join();
                                        Preloader.Remove(contents[i]);
                                    } catch (ThreadStateException) { }
                                }
                            }
                        }
                        // contents[1] is combatContent, already unloaded above, so that attempt
                        // frees little beyond what the first Unload left behind.
                        contents[i].Unload();
                        switch (i) {
                            case 0:
                                OnScreenLogger.Logger.Log("Out of memory, unloading MainMenuContent");
                                break;
                            case 1:
                                OnScreenLogger.Logger.Log("Out of memory, unloading CombatContent");
                                break;
                            case 2:
                                OnScreenLogger.Logger.Log("Out of memory, unloading MenuContent");
                                break;
                            case 3:
                                OnScreenLogger.Logger.Log("Out of memory, unloading PreviousMapContent");
                                break;
                            case 4:
                                OnScreenLogger.Logger.Log("Out of memory, unloading PlayerCombatContent");
                                break;
                        }
                        continue;
                    }
                    break;
				}
                if (map == null)
                    throw new OutOfMemoryException("Error loading " + realContentName + ". Out of memory.");



                // Must run before SetMap, so removed chests, NPCs and events are gone before the
                // map is shown.
                singleton.ModifyMap(map);

                AudioManager.PlayMusic(map.MusicCueName);

                // Set the loaded map to the tile engine, and position the party at the destination portal.
                TileEngine.SetMap(
                    map,
                    originalPortal == null ? null : map.FindPortal(originalPortal.DestinationMapPortalName),
                    (!singleton.mapsAlreadyEntered.Contains(map.AssetName) && !string.IsNullOrEmpty(map.CutsceneOnFirstEnter)) || teleport
                    );
                TileEngine.Map.NpcPositions.Add(TileEngine.PartyLeaderPosition);
                // A map is marked entered even when no cutscene plays. The cutscene needs an
                // arriving portal, so a session that starts on the map marks it without playing
                // it.
                if (!singleton.mapsAlreadyEntered.Contains(map.AssetName)) {
                    singleton.mapsAlreadyEntered.Add(map.AssetName);
                    if (!string.IsNullOrEmpty(map.CutsceneOnFirstEnter) && originalPortal != null) {
                        // Load the first-enter cutscene
                        Cutscene cutscene = MapContent.Load<Cutscene>(Localization.GetLocalizedAssetName(Path.Combine("Cutscenes\\", map.CutsceneOnFirstEnter), MapContent));
                        cutscene.LoadContent(MapContent, SessionContent);
                        // The clone is what is shown and darkened. The loaded instance stays
                        // cached in MapContent.
                        Cutscene potentiallyLocalizedCutscene = cutscene.Clone() as Cutscene;
                        ScreenManager.AddScreen(new CutsceneScreen(potentiallyLocalizedCutscene));
                        if (map.BlackScreenOnFirstEnter)
                            potentiallyLocalizedCutscene.Black.Alpha = 1f;
                    }

                }

                // If the map contains a minimap - load it's content
                if (TileEngine.Map.ShowMiniMap) {
                    MiniMap.LoadContent(Session.SessionContent);
                }
            };

            // Each preloader's key is the manager that is current at this moment, and registration
            // plus start happen under the lock, so the OOM handlers and EndSession see the thread
            // as soon as it runs.
            LoadingScreen.VoidDelegate postLoading = () => {
                if (TileEngine.Map.ShowMiniMap) {
                    MiniMap.Initialize();
                    MiniMap.AdjustRange();
                }
                lock (PreloaderLock) {
                    // Each preloader is keyed by the manager it fills, which lets the OOM handlers
                    // and EndSession find and stop the thread loading into a given manager.
                    singleton.preloader[CombatContent] = loadCombatThread;
                    loadCombatThread.Start();
                }
                lock (PreloaderLock) {
                    Preloader[CraftingMenuContent] = loadCraftingMenuThread;
                    loadCraftingMenuThread.Start();
                }
            };
            // Without a loading screen both steps run in order on the calling thread, so the map
            // is set before the call returns.
            MiniMap.Deactivate();
            if (displayLoadingScreen)
                LoadingScreen.Load(ScreenManager, loading, postLoading);
            else {
                loading.Invoke();
                postLoading.Invoke();
            }
        }   
        #endregion

        #region Player Radius

        /// <summary>
        /// deltaX is object minus player and deltaY player minus object, and XNA screen Y grows
        /// downward, so deltaX &lt;= 0 means the object is at or west of the player and deltaY &gt;= 0
        /// at or above it. Straight directions also limit the sideways offset
        /// to straightTolerance, while diagonals accept the whole quadrant. Example: tolerance 1,
        /// player (5,5), object (6,3), facing North gives deltaX 1 and deltaY 2, so the result is
        /// true.
        /// </summary>
        public static bool PlayerIsLookingAtObject(Direction playerDirection, Xna.Point playerPosition, Xna.Point objectPosition, int straightTolerance)
        {
            int deltaX = objectPosition.X - playerPosition.X;
            int deltaY = playerPosition.Y - objectPosition.Y;
            bool deltaYOk = Math.Abs(deltaY) <= straightTolerance;
            bool deltaXOk = Math.Abs(deltaX) <= straightTolerance;

            switch (playerDirection) {
                // Straight directions
                case Direction.West:
                    return deltaYOk && deltaX <= 0;
                case Direction.North:
                    return deltaXOk && deltaY >= 0;
                case Direction.South:
                    return deltaXOk && deltaY <= 0;
                case Direction.East:
                    return deltaYOk && deltaX >= 0;

                case Direction.NorthWest:
                    return deltaY >= 0 && deltaX <= 0;
                case Direction.SouthWest:
                    return deltaY <= 0 && deltaX <= 0;
                case Direction.NorthEast:
                    return deltaY >= 0 && deltaX >= 0;
                case Direction.SouthEast:
                    return deltaY <= 0 && deltaX >= 0;
            }
            // Any Direction value not handled in the switch is never looking at anything.
            return false;
        }
        /// <summary>
        /// a, b, c, d are signed gaps from the player to each edge of the rectangle, and
        /// deltaX/deltaY are the gaps outside it, 0 when the player is within that span; a &gt;= 0
        /// means the rectangle reaches no farther east than the player. Example: range X 3..6 and
        /// player X 8 give a = 2 and b = -5, so deltaX is 2.
        /// </summary>
        public static bool PlayerIsLookingAtObject(Direction playerDirection, Xna.Point playerPosition, Xna.Point rangeStart, Xna.Point rangeEnd, int straightTolerance)
        {
            int a = playerPosition.X - rangeEnd.X;
            int b = rangeStart.X - playerPosition.X;
            int c = rangeStart.Y - playerPosition.Y;
            int d = playerPosition.Y - rangeEnd.Y;
            int deltaX = a > 0 ? a : (b > 0 ? b : 0);
            int deltaY = c > 0 ? c : (d > 0 ? d : 0);
            bool deltaYOk = Math.Abs(deltaY) <= straightTolerance;
            bool deltaXOk = Math.Abs(deltaX) <= straightTolerance;

            switch (playerDirection) {
                // Straight directions
                case Direction.West:
                    return deltaYOk && a >= 0;
                case Direction.North:
                    return deltaXOk && d >= 0;
                case Direction.South:
                    return deltaXOk && c >= 0;
                case Direction.East:
                    return deltaYOk && b >= 0;

                case Direction.NorthWest:
                    return d >= 0 && a >= 0;
                case Direction.SouthWest:
                    return c >= 0 && a >= 0;
                case Direction.NorthEast:
                    return d >= 0 && b >= 0;
                case Direction.SouthEast:
                    return c >= 0 && b >= 0;
            }
            // Any Direction value not handled in the switch is never looking at anything.
            return false;
        }

        /// <summary>
        /// Inclusive Euclidean test done on squares. Example: maxDistance 2.5 with offsets (2,1)
        /// gives 5 &lt;= 6.25, which is true; offsets (2,2) give 8 &gt; 6.25, which is false.
        /// </summary>
        public static bool PlayerIsNearObject(float maxDistance, Xna.Point playerPos, Xna.Point objectPos)
        {
            int deltaX = Math.Abs(objectPos.X - playerPos.X);
            int deltaY = Math.Abs(objectPos.Y - playerPos.Y);
            if (Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2) <= Math.Pow(maxDistance, 2))
                return true;
            return false;
        }
        public static bool PlayerIsNearObject(float maxDistance, Xna.Point playerPos, Xna.Point rangeStart, Xna.Point rangeEnd)
        {
            // Here a is the gap from the player west to rangeStart, and b the gap east past
            // rangeEnd. Example: range X 3..6 and player X 1 give a = 2 and b = -5, so deltaX is
            // 2. The distance is then measured to the nearest point of the range.
            int a = rangeStart.X - playerPos.X;
            int b = playerPos.X - rangeEnd.X;
            int c = rangeStart.Y - playerPos.Y;
            int d = playerPos.Y - rangeEnd.Y;
            int deltaX = a > 0 ? a : (b > 0 ? b : 0);
            int deltaY = c > 0 ? c : (d > 0 ? d : 0);
            if (Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2) <= Math.Pow(maxDistance, 2))
                return true;
            return false;
        }
        /// <summary>
        /// Straight-facing tolerance is fixed at one tile for both reach checks.
        /// </summary>
        public static bool ObjectWithinReach(float maxDistance, Direction playerDirection, Xna.Point playerPosition, Xna.Point objectPosition)
        {
            return PlayerIsLookingAtObject(playerDirection, playerPosition, objectPosition, 1) && PlayerIsNearObject(maxDistance, playerPosition, objectPosition);
        }
        public static bool ObjectWithinReach(float maxDistance, Direction playerDirection, Xna.Point playerPosition, 
            Xna.Point rangeStart, Xna.Point rangeEnd)
        {
            return PlayerIsLookingAtObject(playerDirection, playerPosition, rangeStart, rangeEnd, 1) && 
                PlayerIsNearObject(maxDistance, playerPosition, rangeStart, rangeEnd);
        }

        #endregion

        #region Encounters
        /// <summary>
        /// Only the first match fires, in the order dialogue, cutscene, portal. An event whose
        /// dialogue or cutscene is not in the map falls through to the next check. Doors are closed
        /// only on steps where nothing fired.
        /// </summary>
        public static bool CheckForEvent(Xna.Point mapPosition)
        {
            DialogueEvent d = TileEngine.Map.DialogueEvents.Find(dialogueEventSearch => dialogueEventSearch.PositionInRange(mapPosition));
            if (d != null && EncounterDialogue(d))
                return true;

            CutsceneEvent c = TileEngine.Map.CutsceneEvents.Find(cutsceneEventSearch => cutsceneEventSearch.PositionInRange(mapPosition));
            if (c != null && EncounterCutscene(c))
                return true;

            MapEntry<Portal> p = TileEngine.Map.PortalEntries.Find(
                    mapEntry => mapEntry.MapPosition == mapPosition || mapEntry.PositionInRange(mapPosition)
                );
            if (p != null) {
                EncounterPortal(p);
                return true;
            }
            foreach (MapEntry<Door> door in TileEngine.Map.DoorEntries) {
                if (door.Content != null && door.Content.IsOpen && door.Content.DoorShouldClose(door, mapPosition)) {
                    door.Content.CloseDoor();
                }
            }
            return false;
        }
        /// <summary>
        /// Fires on the step that moves from outside every save radius to inside one. Example:
        /// stepping in from outside plays the cue and resets active players' modifiers, while
        /// moving within the radius does nothing.
        /// </summary>
        public static void CheckForSavepoint(Xna.Point mapPosition, Xna.Point previousMapPosition)
        {
            if (TileEngine.Map.Savepoints.Find(entry => entry.PositionInRange(mapPosition, Savepoint.SavepointSaveRadius)) != null 
                &&
                TileEngine.Map.Savepoints.Find(entry => entry.PositionInRange(previousMapPosition, Savepoint.SavepointSaveRadius)) == null)
            {
                AudioManager.PlayCue("MenuWalkOverSave");
                foreach (Player p in Party.ActivePlayers) {
                    p.StatisticsModifiers = new StatisticsValue();
                }
            }
        }

        /// <summary>
        /// Checks whether a tile might be passable
        /// </summary>
        /// <param name="mapPosition">Tile position on the map</param>
        /// <returns>True if the tile is <b>not</b> passable</returns>
        public static bool EncounterTile(Xna.Point mapPosition)
        {
            return EncounterTile(mapPosition, null);
        }
        /// <summary>
        /// Checks whether a tile might be passable
        /// </summary>
        /// <param name="mapPosition">Tile position on the map</param>
        /// <param name="character">Position of the moving character, ignored in the check</param>
        /// <returns>True if the tile is <b>not</b> passable</returns>
        public static bool EncounterTile(Xna.Point mapPosition, PlayerPosition character)
        {
            // Returns true at the first blocker, in the order chest, NPC, closed door, savepoint.
            // NPC checks ignore the party leader and the moving character. Savepoints block within
            // their collision radius, not their save radius.
            MapEntry<Chest> c = TileEngine.Map.ChestEntries.Find(mapEntry => mapEntry.PositionInRange(mapPosition));
            if (c != null)
            {
                return true;
            }

            PlayerPosition p = TileEngine.Map.NpcPositions.Find(
                player => character == null ? 
                          player != TileEngine.PartyLeaderPosition && player.InRange(mapPosition) :
                          player != TileEngine.PartyLeaderPosition && character != player && player.InRange(mapPosition) 
            );
            if (p != null)
            {
                return true;
            }

            MapEntry<Door> door = TileEngine.Map.DoorEntries.Find(mapEntry => mapEntry.PositionInRange(mapPosition));
            if (door != null && door.Content != null && !door.Content.IsOpen)
            {
                return true;
            }

            SavepointEntry spEntry = TileEngine.Map.Savepoints.Find(entry => entry.PositionInRange(mapPosition, Savepoint.SavepointCollision));
            if (spEntry != null)
                return true;

            return false;
        }
        /// <summary>
        /// Checks whether a tile has a tile-property (chest, door etc.), if the player is looking at it, and is close enough to
        /// interact with.
        /// </summary>
        /// <param name="mapPosition"></param>
        /// <param name="direction">Direction the player is facing</param>
        /// <returns>True if an object was interacted with</returns>
        public static bool EncounterTileAction(Xna.Point mapPosition, Direction direction)
        {
            // Chests and doors are reached at 3 tiles, NPCs at 2.5. Only the first door in reach
            // is examined: if it is open, the NPC check runs even when another closed door is in
            // reach.
            MapEntry<Chest> c = TileEngine.Map.ChestEntries.Find(mapEntry =>
                                    ObjectWithinReach(3.0f, direction, mapPosition, mapEntry.MapPositionRangeStart, mapEntry.MapPositionRangeEnd)
                                );
            if (c != null)
            {
                EncounterChest(c);
                return true;
            }

            MapEntry<Door> d = TileEngine.Map.DoorEntries.Find(
                mapEntry => ObjectWithinReach(3.0f, direction, mapPosition, mapEntry.MapPositionRangeStart, mapEntry.MapPositionRangeEnd)
            );
            if (d != null && d.Content != null && !d.Content.IsOpen)
            {
                EncounterDoor(d);
                return true;
            }
            // Positions with no Npc, such as party members placed by ModifyMap, are never talked
            // to.
            PlayerPosition npcPosition = TileEngine.Map.NpcPositions.Find(npcPos => npcPos.Npc != null && ObjectWithinReach(2.5f, direction, mapPosition, npcPos.TilePosition));
            if (npcPosition != null)
            {
                EncounterNpc(npcPosition.Npc);
                return true;
            }
            
            return false;
        }


        public static void EncounterFixedCombat(MapEntry<FixedCombat> fixedCombatEntry)
        {
            if (fixedCombatEntry == null || fixedCombatEntry.Content == null)
                throw new ArgumentNullException("fixedCombatEntry");

            // The check and the start share one lock, so two callers cannot both start combat.
            lock (CombatEngine.CombatSingletonLock) {
                if (CombatEngine.IsActive == false)
                    CombatEngine.StartNewCombat(fixedCombatEntry);
            }
        }
        public static void EncounterChest(MapEntry<Chest> chestEntry)
        {
            if (chestEntry == null || chestEntry.Content == null)
                throw new ArgumentNullException("chestEntry");
            singleton.screenManager.AddScreen(new ChestScreen(chestEntry));
        }
        /// <summary>
        /// The event is removed and recorded only when the dialogue is found, so an event naming an
        /// absent dialogue stays on the map and returns false.
        /// </summary>
        public static bool EncounterDialogue(DialogueEvent dialogueEvent)
        {
            if (dialogueEvent == null)
                throw new ArgumentNullException("DialogueEvent");
            Dialogue d = TileEngine.Map.Dialogues.Find(dialogueSearch => dialogueSearch.DialogueName.Equals(dialogueEvent.DialogueName, StringComparison.OrdinalIgnoreCase));
            if (d == null)
                return false;
            singleton.screenManager.AddScreen(new CutsceneScreen(d));
            RemoveDialogueEvent(dialogueEvent);

            return true;
        }
        public static bool EncounterCutscene(CutsceneEvent cutsceneEvent)
        {
            if (cutsceneEvent == null)
                throw new ArgumentNullException("DialogueEvent");
            // Matched case-insensitively by name. As with dialogue, the event stays on the map
            // unless its cutscene is found.
            Cutscene c = TileEngine.Map.Cutscenes.Find(cutsceneSearch => cutsceneSearch.Name.Equals(cutsceneEvent.CutsceneName, StringComparison.OrdinalIgnoreCase));
            if (c == null)
                return false;
            singleton.screenManager.AddScreen(new CutsceneScreen(c));
            RemoveCutsceneEvent(cutsceneEvent);

            return true;
        }
        public static void EncounterStore(MapEntry<Store> storeEntry)
        {
            if (storeEntry == null || storeEntry.Content == null)
                throw new ArgumentNullException("storeEntry");
            // The shop gets a clone of the store, so changes made while shopping do not reach the
            // map's Store.
            singleton.screenManager.AddScreen(new ShopMenu(storeEntry.Content.Clone() as Store));
        }
        public static void EncounterDoor(MapEntry<Door> doorEntry)
        {
            if (doorEntry == null || doorEntry.Content == null)
                throw new ArgumentNullException("doorEntry");
            // Opens freely when no item is required. Otherwise it opens on the first inventory
            // gear whose name matches, ignoring case, and the item stays in the inventory. With no
            // match nothing happens.
            if (string.IsNullOrEmpty(doorEntry.Content.RequiredItem)) {
                doorEntry.Content.OpenDoor();
                return;
            }

            foreach (ContentEntry<Gear> item in Party.Inventory) {
                if (item.Content != null && item.Content.Name.Equals(doorEntry.Content.RequiredItem, StringComparison.OrdinalIgnoreCase)) {
                    doorEntry.Content.OpenDoor();
                    break;
                }
            }
        }
        public static void EncounterNpc(Npc npc)
        {
            // Advances to the next entry before playing it, so the first click plays the entry
            // after the current one. With no next entry the click does nothing.
            if (npc.EventsOnClickSet != null && npc.EventsOnClickSet.NextEntry != null) {
                npc.EventsOnClickSet.SwitchToNextEntry();
                singleton.screenManager.AddScreen(new CutsceneScreen(npc.EventsOnClickSet.CurrentEntry.Cutscene.Clone() as Cutscene));
            }
        }
        public static void EncounterPortal(MapEntry<Portal> portalEntry)
        {
            EncounterPortal(portalEntry, false);
        }
        public static void EncounterPortal(MapEntry<Portal> portalEntry, bool teleport)
        {
            if (portalEntry == null || portalEntry.Content == null)
                throw new ArgumentNullException("portalEntry");
            // The one-argument overloads come here and always show a loading screen.
            ChangeMap(portalEntry.Content.DestinationMapContentName, portalEntry.Content, teleport, true);
        }
        public static void EncounterPortal(MapEntry<Portal> portalEntry, bool teleport, bool displayLoadingScreen)
        {
            if (portalEntry == null || portalEntry.Content == null)
                throw new ArgumentNullException("portalEntry");
            ChangeMap(portalEntry.Content.DestinationMapContentName, portalEntry.Content, teleport, displayLoadingScreen);
        }
        public static void EncounterSavepoint(SavepointEntry spEntry)
        {
            if (spEntry == null)
                throw new ArgumentNullException("spEntry");
            // With nobody signed in, the sign-in guide opens and the save flow does not start. The
            // selector calls GetDevice, which sees the stored spEntry and opens a save menu.
            if (GamerServices.Gamer.SignedInGamers.Count > 0)
            {
                try {
                    if (singleton != null && !GamerServices.Guide.IsVisible)
                    {
                        singleton.storageDevice = null;
                        string tag = "GetDevice for Player";
                        singleton.spEntry = spEntry;
                        StorageDevice.BeginShowSelector(singleton.GetDevice, tag);
                    }
                } catch (Exception) {
                    // GetScreens lists screens with the topmost last, so a failure to show the
                    // selector unblocks input on the top screen.
                    ScreenManager.GetScreens()[ScreenManager.GetScreens().Length - 1].InputBlocked = false;
                }
            }
            else
            {
                GamerServices.Guide.ShowSignIn(1, false);
            }
        }
        #endregion

        public static Cutscene CombatTransition
        {
            get { return combatTransition; }
        }
        /// <summary>
        /// Rolls 0 to 99. Example: probability 10, minimum 5, maximum 20: roll 7 at distance 3
        /// gives false, roll 7 at distance 6 starts combat, and roll 50 at distance 25 starts it
        /// anyway.
        /// </summary>
        public static bool CheckForRandomCombat(RandomCombat randomCombat)
        {
            if (randomCombat == null || randomCombat.CombatProbability <= 0 || CombatEngine.IsActive)
                return false;
            int randomValue = random.Next(100);
            if (randomValue < randomCombat.CombatProbability) {
                if (DistanceCoveredSinceCombat >= randomCombat.MinimumDistance) {
                    ScreenManager.AddScreen(new CutsceneScreen(combatTransition.Clone() as Cutscene, randomCombat));
                    return true;
                }
            } else if (DistanceCoveredSinceCombat >= randomCombat.MaximumDistance) {
                ScreenManager.AddScreen(new CutsceneScreen(combatTransition.Clone() as Cutscene, randomCombat));
                return true;
            }
            return false;

        }

        #region Events
        public static void RemoveChest(MapEntry<Chest> mapEntry)
        {
            if (mapEntry == null)
                return;
            if (TileEngine.Map != null) {
                // Chests are matched on content name and position. A record is added only when
                // something was removed, so calling again for the same chest adds no duplicate.
                int removedCount = TileEngine.Map.ChestEntries.RemoveAll(
                    entry => entry.ContentName == mapEntry.ContentName && entry.MapPosition == mapEntry.MapPosition
                );
                if (removedCount > 0) {
                    singleton.removedMapChests.Add(new RemovedMapChestSaveData(TileEngine.Map.AssetName, mapEntry.MapPosition, mapEntry.ContentName));
                }
            }
        }
        public static List<RemovedMapAssetSaveData> RemovedNpcs
        {
            get { return singleton != null ? singleton.removedNpcs : null; }
            set { if (singleton != null) singleton.removedNpcs = value; }
        }
        public static void RemoveNpc(MapEntry<Npc> mapEntry)
        {
            if (mapEntry == null)
                return;
            if (TileEngine.Map != null) {
                // The record keeps no position, so ModifyMap removes every NPC entry with that
                // content name from the map on later loads.
                int removedCount = TileEngine.Map.NpcEntries.RemoveAll(
                    entry => entry.ContentName == mapEntry.ContentName && entry.MapPosition == mapEntry.MapPosition
                );
                if (removedCount > 0) {
                    singleton.removedNpcs.Add(new RemovedMapAssetSaveData(TileEngine.Map.AssetName, mapEntry.ContentName));
                }
            }
        }
        public static void RemoveDialogueEvent(DialogueEvent dialogue)
        {
            if (dialogue == null)
                return;
            if (TileEngine.Map != null) {
                int removedCount = TileEngine.Map.DialogueEvents.RemoveAll(
                    dEvent => dEvent.DialogueName == dialogue.DialogueName && dEvent.Position == dialogue.Position
                );
                if (removedCount > 0) {
                    // Recorded by dialogue name only; ModifyMap removes every event on that map
                    // naming the same dialogue.
                    singleton.removedDialogueEvents.Add(new RemovedMapAssetSaveData(TileEngine.Map.AssetName, dialogue.DialogueName));
                }
            }
        }
        public static void RemoveCutsceneEvent(CutsceneEvent cutscene)
        {
            if (cutscene == null)
                return;
            if (TileEngine.Map != null) {
                int removedCount = TileEngine.Map.CutsceneEvents.RemoveAll(
                    cEvent => cEvent.CutsceneName == cutscene.CutsceneName && cEvent.Position == cutscene.Position
                );
                if (removedCount > 0) {
                    // Recorded by cutscene name only; ModifyMap removes every event on that map
                    // naming the same cutscene.
                    singleton.removedCutsceneEvents.Add(new RemovedMapAssetSaveData(TileEngine.Map.AssetName, cutscene.CutsceneName));
                }
            }
        }
        public static List<NpcPlayerPositionSaveData> PreviousNpcPositions
        {
            get { return singleton != null ? singleton.previousNpcPositions : null; }
            set { if (singleton != null) singleton.previousNpcPositions = value; }
        }
        public void StoreNpcPositions(Map map)
        {
            if (map == null)
                return;
            // Remove all npcs on this map from previous-npc-positions
            singleton.previousNpcPositions.RemoveAll(pos => map.AssetName.EndsWith(pos.MapContentName, StringComparison.OrdinalIgnoreCase));
            
            foreach (PlayerPosition npc in map.NpcPositions) {
                if (!string.IsNullOrEmpty(npc.CharacterName) && npc.CharacterName.Equals(TileEngine.PartyLeaderPosition.CharacterName, StringComparison.OrdinalIgnoreCase))
                    continue;
                // The lookup spans every map's records, so a character already recorded for
                // another map is not recorded again for this one.
                if (XboxListHelper<NpcPlayerPositionSaveData>.Find(singleton.previousNpcPositions, pos => pos.CharacterName.Equals(npc.Character.Name, StringComparison.OrdinalIgnoreCase)) == null) {
                    int nextEventPos = 0;
                    int nextEventPosOnClick = 0;
                    bool concurrentEventsEnabled = true;
                    if (npc.Npc != null) {
                        if (npc.Npc.ConcurrentEventsSet != null && npc.Npc.ConcurrentEventsSet.Entries.Count > 0) {
                            nextEventPos = npc.Npc.ConcurrentEventsSet.NextEntryPos;
                            concurrentEventsEnabled = npc.Npc.ConcurrentEventsEnabled;
                        }
                        if (npc.Npc.EventsOnClickSet != null && npc.Npc.EventsOnClickSet.Entries.Count > 0)
                            nextEventPosOnClick = npc.Npc.EventsOnClickSet.NextEntryPos;
                        // Event indices are read before this check, but an NPC that does not save
                        // its state is skipped without a record.
                        if (!npc.Npc.SaveCharacterState)
                            continue;
                    }
                    int mapSpriteIdx = npc.Character.MapSprites.IndexOf(npc.Character.CustomMapSprite);
                    int walkingSpriteIdx = npc.Character.WalkingSprites.IndexOf(npc.Character.CustomWalkingSprite);

                    singleton.previousNpcPositions.Add(new NpcPlayerPositionSaveData(npc, map.AssetName, nextEventPos, concurrentEventsEnabled, nextEventPosOnClick, 
                        mapSpriteIdx, walkingSpriteIdx, npc.Character.HoldLastFrame ? npc.Character.CurrentAnimationName : null));
                }
            }
        }
        /// <summary>
        /// Only ModifyMap filters entries, by matching a record's map name as a suffix of the map's
        /// asset name. NPC positions, by contrast, are restored only when the stored map name
        /// equals the asset name, ignoring case.
        /// </summary>
        private void ModifyMap(Map map)
        {
            if (map == null)
                throw new ArgumentNullException("map");

            // Remove all previously removed map chests
            if (removedMapChests != null && removedMapChests.Count > 0)
                map.ChestEntries.RemoveAll(mapEntry => XboxListHelper<RemovedMapChestSaveData>.Exists(removedMapChests, removedEntry => map.AssetName.EndsWith(removedEntry.MapContentName, StringComparison.OrdinalIgnoreCase) && removedEntry.ContentName.Equals(mapEntry.ContentName, StringComparison.OrdinalIgnoreCase) && removedEntry.MapPosition == mapEntry.MapPosition));

            // Remove all previously removed npcs
            if (removedNpcs != null && removedNpcs.Count > 0)
                map.NpcEntries.RemoveAll(mapEntry => XboxListHelper<RemovedMapAssetSaveData>.Exists(removedNpcs, removedEntry => map.AssetName.EndsWith(removedEntry.MapContentName, StringComparison.OrdinalIgnoreCase) && removedEntry.ContentName.Equals(mapEntry.ContentName, StringComparison.OrdinalIgnoreCase)));

            // Remove all previously removed dialogue
            if (removedDialogueEvents != null && removedDialogueEvents.Count > 0)
                map.DialogueEvents.RemoveAll(dEvent => XboxListHelper<RemovedMapAssetSaveData>.Exists(removedDialogueEvents, removedEntry => map.AssetName.EndsWith(removedEntry.MapContentName, StringComparison.OrdinalIgnoreCase) && removedEntry.ContentName.Equals(dEvent.DialogueName, StringComparison.OrdinalIgnoreCase)));

            // Remove all previously removed cutscenes
            if (removedCutsceneEvents != null && removedCutsceneEvents.Count > 0)
                map.CutsceneEvents.RemoveAll(cEvent => XboxListHelper<RemovedMapAssetSaveData>.Exists(removedCutsceneEvents, removedEntry => map.AssetName.EndsWith(removedEntry.MapContentName, StringComparison.OrdinalIgnoreCase) && removedEntry.ContentName.Equals(cEvent.CutsceneName, StringComparison.OrdinalIgnoreCase)));
            
            // Remove all previous npc positions from this map, if they have any.
            map.NpcPositions.RemoveRange(0, map.NpcPositions.Count);
            // Saved positions resolve first to a hidden NPC with that NPC name, then to an active
            // player with that character name. A record matching neither is dropped.
            if (previousNpcPositions != null && previousNpcPositions.Count > 0) {
                foreach (NpcPlayerPositionSaveData npcPos in singleton.previousNpcPositions) {
                    if (!string.IsNullOrEmpty(npcPos.CharacterName) && npcPos.CharacterName.Equals(TileEngine.PartyLeaderPosition.CharacterName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    Npc npc = XboxListHelper<Npc>.Find(map.HiddenNpcList, n => n.Name.Equals(npcPos.NpcName, StringComparison.OrdinalIgnoreCase));
                    if (npc != null && !string.IsNullOrEmpty(npcPos.MapContentName) && npcPos.MapContentName.Equals(map.AssetName, StringComparison.OrdinalIgnoreCase))
                        map.NpcPositions.Add(npcPos.ToPlayerPosition(npc, npc));
                    else {
                        Player p = XboxListHelper<Player>.Find(Party.ActivePlayers, pl => pl.Name.Equals(npcPos.CharacterName, StringComparison.OrdinalIgnoreCase));
                        if (p != null && !string.IsNullOrEmpty(npcPos.MapContentName) && npcPos.MapContentName.Equals(map.AssetName, StringComparison.OrdinalIgnoreCase))
                            map.NpcPositions.Add(npcPos.ToPlayerPosition(null, p));
                    }
                }
            }
            // Add all npcs to the map that have not already been added (through previous-npc-pos)
            foreach (MapEntry<Npc> npcEntry in map.NpcEntries) {
                // NPC entries without a restored position start at their map position. Matching is
                // by character name, so a restored NPC is not added twice.
                if (XboxListHelper<PlayerPosition>.Find(map.NpcPositions, pos => pos.Character.Name.Equals(npcEntry.Content.Name, StringComparison.OrdinalIgnoreCase)) == null) {
                    PlayerPosition p = new PlayerPosition {
                        Npc = npcEntry.Content,
                        Character = npcEntry.Content,
                        TilePosition = npcEntry.MapPosition
                    };
                    map.NpcPositions.Add(p);
                }
            }

        }
        #endregion

        #region Properties
        public static ScreenManager ScreenManager
        {
            get { return singleton != null ? singleton.screenManager : null; }
        }
        public static GameplayScreen GameplayScreen
        {
            get { return singleton != null ? singleton.gameplayScreen : null; }
        }
        public static Hud Hud
        {
            get { return singleton != null ? singleton.hud : null; }
        }
        public static MenuComponent OnScreenMenuComponent
        {
            get { return singleton != null ? singleton.onScreenMenuComponent : null; }
        }
        public static bool IsActive
        {
            get { return singleton != null; }
        }
        /// <summary>
        /// Gets the length of play time in current game session
        /// </summary>
        public static TimeSpan TimePlayed
        {
            get { return singleton != null ? singleton.timePlayed : TimeSpan.Zero; }
        }
        /// <summary>
        /// Gets the number of times the game has been finished (assumed to be equal to the amount of current NG+).
        /// </summary>
        public static int TimesGameFinished
        {
            get { return singleton != null ? singleton.timesGameFinished : -1; }
        }

        public static AphelionData.GameMode GameMode
        {
            get { return singleton != null ? singleton.gameMode : null; }
        }
        #endregion

        #region Instantiate Session
        /// <summary>
        /// All seven managers share the game's services and root directory but cache separately, so
        /// unloading one leaves the others intact.
        /// </summary>
        private Session(ScreenManager screenManager, GameplayScreen gameplayScreen)
        {
            if (screenManager == null)
                throw new ArgumentNullException("screenManager");
            if (gameplayScreen == null)
                throw new ArgumentNullException("gameplayScreen");
            this.screenManager = screenManager;
            this.gameplayScreen = gameplayScreen;
            this.menuContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.craftingMenuContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.sessionContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.mapContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.previousMapContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.combatContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.playerCombatContent = new Content.ContentManager(screenManager.Game.Services, screenManager.Game.Content.RootDirectory);
            this.hud = new Hud(screenManager);
            this.onScreenMenuComponent = new ListComponent(Fonts.DescriptionFont) { Active = false };
            MenuEntry e = new MenuEntry("");
            e.Position = new Xna.Vector2(1133, 652);
            e.Texture = sessionContent.Load<Xna.Graphics.Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\world_menu_inactive", sessionContent));
            e.TextureSelected = sessionContent.Load<Xna.Graphics.Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\world_menu_active", sessionContent));
            // Selecting the on-screen world menu entry opens the pause menu through
            // openMenuSelected.
            e.Selected += new EventHandler<EventArgs>(openMenuSelected);
            onScreenMenuComponent.AddToMenuEntries(e);
            onScreenMenuComponent.Initialize();
           
            // The fade cutscenes are stored in CutsceneEngine's statics. EndSession sets them back
            // to null.
            CutsceneEngine.FadeOutCutscene = this.sessionContent.Load<Cutscene>(
                Localization.GetLocalizedAssetName(Path.Combine("Cutscenes\\", "FadeOut"), this.sessionContent)
            );
            CutsceneEngine.FadeInCutscene = this.sessionContent.Load<Cutscene>(
                Localization.GetLocalizedAssetName(Path.Combine("Cutscenes\\", "FadeIn"), this.sessionContent)
            );
            CutsceneEngine.FadeOutCutscene.LoadContent(this.sessionContent);
            CutsceneEngine.FadeInCutscene.LoadContent(this.sessionContent);

            CutsceneEngine.FadeOutToWhiteCutscene = this.sessionContent.Load<Cutscene>(
                Localization.GetLocalizedAssetName(Path.Combine("Cutscenes\\", "FadeOutToWhite"), this.sessionContent)
            );
            CutsceneEngine.FadeInFromWhiteCutscene = this.sessionContent.Load<Cutscene>(
                Localization.GetLocalizedAssetName(Path.Combine("Cutscenes\\", "FadeInFromWhite"), this.sessionContent)
            );
            CutsceneEngine.FadeOutToWhiteCutscene.LoadContent(this.sessionContent);
            CutsceneEngine.FadeInFromWhiteCutscene.LoadContent(this.sessionContent);

            combatTransition = this.sessionContent.Load<Cutscene>(
                Localization.GetLocalizedAssetName("Cutscenes\\CombatTransition", this.sessionContent)
            );
            combatTransition.LoadContent(this.sessionContent);
        }
        #endregion

        #region Updating
        public static void Update(Xna.GameTime gameTime)
        {
            if (singleton == null) return;
            // During combat, only the combat engine updates and the tile engine is left paused.
            if (CombatEngine.IsActive) {
                CombatEngine.Update(gameTime);
                return;
            }


            bool allowMovement = true;
            
            TileEngine.Update(gameTime, allowMovement);
            // Gives up the rest of the time slice so other ready threads, such as preloaders, can
            // run.
            Thread.Sleep(0);
        }
        public static void UpdateTimePlayed(Xna.GameTime gameTime)
        {
            // Needs an active session; it adds the frame's elapsed game time.
            singleton.timePlayed += gameTime.ElapsedGameTime;
        }
        static void openMenuSelected(object sender, EventArgs e)
        {
            SavepointEntry savepoint;
            if (TileEngine.Map != null)
                savepoint = TileEngine.Map.Savepoints.Find(entry => entry.PositionInRange(TileEngine.PartyLeaderPosition.TilePosition, Savepoint.SavepointSaveRadius));
            else
                savepoint = null;
            ScreenManager.AddScreen(new PauseGameMenu(savepoint));
        }
        #endregion

        #region Drawing
        public static void Draw(Xna.GameTime gameTime)
        {
            Graphics.SpriteBatch spriteBatch = singleton.screenManager.SpriteBatch;
            if (CombatEngine.IsActive) {
                // Begin the batch
                if (CombatEngine.UnderneathLayer != null) {
                    spriteBatch.Begin();
                    CutsceneEngine.Draw(CombatEngine.UnderneathLayer, false, spriteBatch, gameTime);
                }
                if (CombatEngine.CombatTexture != null) {
                    if (CombatEngine.UnderneathLayer == null)
                        spriteBatch.Begin();
                    spriteBatch.Draw(CombatEngine.CombatTexture, Xna.Vector2.Zero, Xna.Color.White);
                    spriteBatch.End();
                }
                else if (CombatEngine.UnderneathLayer != null)
                    spriteBatch.End();
                spriteBatch.Begin(Graphics.SpriteSortMode.BackToFront, Graphics.BlendState.AlphaBlend);
                CombatEngine.Draw(gameTime);
                
                // End the batch
                spriteBatch.End();

                if (CombatEngine.TopmostLayer != null) {
                    spriteBatch.Begin();
                    CutsceneEngine.Draw(CombatEngine.TopmostLayer, false, spriteBatch, gameTime);
                    spriteBatch.End();
                }

            } else
                singleton.DrawNonCombat(gameTime);

            // The HUD is drawn on top in both combat and map modes.
            singleton.hud.Draw();
        }
        void DrawNonCombat(Xna.GameTime gameTime)
        {
            Graphics.SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // Three passes: bottom layers and shadows, then depth-sorted sprites, then top layers,
            // so sprites sit between the two layer groups.
            spriteBatch.Begin();

            // Draw the map. Split the bottom, currently-drawn layers
            // and the top currently-drawn layers into different passes.
            if (TileEngine.Map.Texture != null) {
                TileEngine.DrawLayers(spriteBatch, true, true, true, false, false, false, false, false, gameTime);
                DrawShadows(spriteBatch);
            }

            spriteBatch.End();
            // Depth is 1 - y / viewport height, and BackToFront draws small depths last. Example:
            // with height 720, a sprite at y 600 gets about 0.17 and covers one at y 100 with
            // about 0.86.
            spriteBatch.Begin(Graphics.SpriteSortMode.BackToFront, Graphics.BlendState.AlphaBlend);

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Draw all the characters, depending on their state: idle or walking
            foreach (PlayerPosition pos in TileEngine.Map.NpcPositions) {
                if (pos.Character == null)
                    continue;
                AphelionData.Character c = pos.Character;
                Xna.Vector2 npcPos = TileEngine.GetScreenPosition(pos);
                // Positions are rounded to whole pixels before drawing.
                npcPos = new Xna.Vector2((float)Math.Round(npcPos.X), (float)Math.Round(npcPos.Y));
                c.Direction = pos.Direction;
                c.ResetAnimation(pos.IsMoving);
                switch (pos.Character.State) {
                    case AphelionData.Character.CharacterState.Idle:
                        // An idle character with no map sprite is skipped, not drawn with its
                        // walking sprite.
                        if (c.CurrentMapSprite == null)
                            continue;
                        c.CurrentMapSprite.UpdateAnimation(elapsedTime);
                        c.CurrentMapSprite.Draw(spriteBatch, npcPos, 1f - (npcPos.Y / TileEngine.Viewport.Height));
                        break;
                    case AphelionData.Character.CharacterState.Walking:
                        if (c.CurrentWalkingSprite != null) {
                            c.CurrentWalkingSprite.UpdateAnimation(elapsedTime);
                            c.CurrentWalkingSprite.Draw(spriteBatch, npcPos, 1f - (npcPos.Y / TileEngine.Viewport.Height));
                        } else if (c.CurrentMapSprite != null) {
                            c.CurrentMapSprite.UpdateAnimation(elapsedTime);
                            c.CurrentMapSprite.Draw(spriteBatch, npcPos, 1f - (npcPos.Y / TileEngine.Viewport.Height));
                        }
                        break;
                }
            }

            // Draw other stuff like doors
            foreach (MapEntry<Door> door in TileEngine.Map.DoorEntries) {

                if (door.Content != null) {
                    Xna.Vector2 doorPos = TileEngine.GetScreenPosition(door.MapPosition);
                    doorPos = new Xna.Vector2((float)Math.Round(doorPos.X), (float)Math.Round(doorPos.Y));
                    if (door.Content.Sprite != null) {
                        door.Content.Sprite.UpdateAnimation(elapsedTime);
                        door.Content.Sprite.Draw(spriteBatch, doorPos, 1f - (doorPos.Y / TileEngine.Viewport.Height));
                    }
                }
            }

            // Draw chests
            foreach (MapEntry<Chest> chest in TileEngine.Map.ChestEntries) {
                if (chest.Content != null) {
                    Xna.Vector2 chestPos = TileEngine.GetScreenPosition(chest.MapPosition);
                    chestPos = new Xna.Vector2((float)Math.Round(chestPos.X), (float)Math.Round(chestPos.Y));
                    // Only chest depth is clamped to 0..1; the other sprites pass the raw value to
                    // their Draw.
                    spriteBatch.Draw(chest.Content.Texture, chestPos, 
                        null, Xna.Color.White, 
                        0, Xna.Vector2.Zero, 1, Graphics.SpriteEffects.None, 
                        Xna.MathHelper.Clamp(1f - (chestPos.Y / TileEngine.Viewport.Height), 0, 1));
                }
            }

            // Draw savepoints
            foreach (SavepointEntry sp in TileEngine.Map.Savepoints)
            {
                if (sp.Savepoint != null)
                {
                    Xna.Vector2 spPos = TileEngine.GetScreenPosition(sp.Position);
                    spPos = new Xna.Vector2((float)Math.Round(spPos.X), (float)Math.Round(spPos.Y));
                    if (sp.Savepoint.Sprite != null)
                    {
                        sp.Savepoint.Sprite.UpdateAnimation(elapsedTime);
                        sp.Savepoint.Sprite.Draw(spriteBatch, spPos, 1f - (spPos.Y / TileEngine.Viewport.Height));
                    }
                }
            }

            spriteBatch.End();
            spriteBatch.Begin();

            // Draw the top layers
            if (TileEngine.Map.Texture != null) {
                TileEngine.DrawLayers(spriteBatch, false, false, false, true, true, true, true, true, gameTime);
            }

            spriteBatch.End();
        }
        void DrawShadows(Graphics.SpriteBatch spriteBatch)
        {
            // The origin centres the shadow across the tile and moves it down by a sixth of its
            // height. Example: shadow 48x24 on a 32x32 tile gives an origin of (8, -8). The batch
            // is unsorted, so depth 1 has no effect.
            foreach (PlayerPosition pos in TileEngine.Map.NpcPositions) {
                AphelionData.Character c = pos.Character;
                if (c != null && c.DrawShadow)
                    spriteBatch.Draw(c.ShadowTexture, TileEngine.GetScreenPosition(pos), 
                        null, Xna.Color.White, 
                        0, new Xna.Vector2((c.ShadowTexture.Width - TileEngine.Map.TileSize.X) / 2, (c.ShadowTexture.Height - TileEngine.Map.TileSize.Y) / 2 - c.ShadowTexture.Height / 6), 
                        1, Graphics.SpriteEffects.None, 
                        1f);
            }
        }
        #endregion

        #region Static methods (other)
        /// <summary>
        /// Starts a new session
        /// </summary>
        /// <param name="gameStartDescription">Game start description</param>
        /// <param name="screenManager">Game screen manager</param>
        /// <param name="gameplayScreen">Gameplay screen</param>
        public static void StartNewSession(GameStartDescription gameStartDescription, ScreenManager screenManager, GameplayScreen gameplayScreen)
        {
            if (gameStartDescription == null)
                throw new ArgumentNullException("gameStartDescripton");
            if (screenManager == null)
                throw new ArgumentNullException("screenManager");
            if (gameplayScreen == null)
                throw new ArgumentNullException("gameplayScreen");
            // The old session ends first, and the main-menu content is released once the new
            // session's assets are loaded. The three-argument ChangeMap then loads the start map
            // synchronously, with no loading screen.
            EndSession();
            singleton = new Session(screenManager, gameplayScreen);
            screenManager.MainMenuContent.Unload();
            singleton.party = new Party(gameStartDescription, SessionContent);
            ChangeMap(gameStartDescription.MapContentName, null, false);
        }
        /// <summary>
        /// Quits the game session, stopping the preloading threads and unloading the session's content.
        /// </summary>
        public static void EndSession()
        {
            // Preloaders are stopped before the managers are unloaded. The gameplay screen is kept
            // in a local and exited last, after the singleton and map are cleared.
            if (singleton != null) {
                // The screen is kept in a local and the field cleared before anything else is torn
                // down.
                GameplayScreen gameplayScreen = singleton.gameplayScreen;
                singleton.gameplayScreen = null;

                AudioManager.PopMusic();

                Dictionary<ContentManager, Thread>.ValueCollection preloaderThreads;
                lock (PreloaderLock) {
                    preloaderThreads = Preloader.Values;
                }
                // Preloaders are only asked to stop, not joined. Any still running end at their
                // next PreloaderStopped check.
                foreach (Thread t in preloaderThreads) {
                    if (t != null) {
                        StopPreloader(t);
                    }
                }
                if (singleton.combatContent != null) {
                    singleton.combatContent.Unload();
                }
                singleton.playerCombatContent.Unload();
                singleton.menuContent.Unload();
                singleton.craftingMenuContent.Unload();
                singleton.mapContent.Unload();
                singleton.previousMapContent.Unload();
                singleton.sessionContent.Unload();
                CutsceneEngine.FadeInCutscene = null;
                CutsceneEngine.FadeInFromWhiteCutscene = null;
                CutsceneEngine.FadeOutCutscene = null;
                CutsceneEngine.FadeOutToWhiteCutscene = null;
                singleton = null;


                TileEngine.SetMapToNull();
                GC.Collect();
                if (gameplayScreen != null)
                    gameplayScreen.ExitScreen();
            }
        }
        /// <summary>
        /// Saves the session - initializes save-process
        /// </summary>
        /// <param name="storageDevice">Storage device on which to save</param>
        /// <param name="spEntry">SavepointEntry to save at</param>
        /// <param name="filename">Name of save file to save as (########.sav)</param>
        /// <returns>SaveGameData object with information about saved data, or null if save failed.</returns>
        public static SaveGameData SaveSession(StorageDevice storageDevice, SavepointEntry spEntry, string filename)
        {
            
            // The current map's NPCs are stored first, so the save reflects where they stand now.
            // Both spEntry and its Savepoint must be non-null.
            singleton.StoreNpcPositions(TileEngine.Map);
            SaveGameData data = new SaveGameData(Party, singleton.removedMapChests, singleton.removedNpcs,
                singleton.removedDialogueEvents, singleton.removedCutsceneEvents, singleton.previousNpcPositions,
                singleton.mapsAlreadyEntered, (int)singleton.timePlayed.TotalHours, singleton.timePlayed.Minutes,
                singleton.timePlayed.Seconds, singleton.timesGameFinished, TileEngine.Map.AssetName,
                TileEngine.PartyLeaderPosition, spEntry.Description, spEntry.Savepoint.NewGamePlus, GameMode
            );
            singleton.savegame = data;
            singleton.filename = filename;
            singleton.storageDevice = storageDevice;
            try {
                // openContainer runs on the storage callback and is the only place that sets
                // savingFinished.
                storageDevice.BeginOpenContainer(SaveGameContainerName, singleton.openContainer, "container");

                // Blocks until openContainer sets savingFinished on the storage callback. The
                // finally block resets the flag for the next save. A save that failed there
                // leaves savegame set.
                while (singleton.savingFinished == false) {
                    Thread.Sleep(0);
                }
                if (singleton.savegame != null)
                    return null;
            } catch (Exception) {
                return null; 
            } finally {
                singleton.savingFinished = false;
            }
            return data;
        }
        /// <summary>
        /// Runs on the storage callback. FileMode.Create overwrites an existing save of the same
        /// name. savingFinished is set last because it releases the waiting SaveSession, also
        /// when the save fails.
        /// </summary>
        void openContainer(IAsyncResult result) 
        { 
            Stream writer = null;
            try {
                container = storageDevice.EndOpenContainer(result); 
                // Open or create the file. 
                writer = container.OpenFile(this.filename, FileMode.Create); 
                // Serializes the whole SaveGameData into the file named by SaveSession.
                XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                serializer.Serialize(writer, savegame); 

                writer.Close();

                container.Dispose();

                // Clearing savegame is what SaveSession reads as success.
                savegame = null; this.filename = null;
            } catch (Exception) {
                if (writer != null)
                    writer.Close();
                if (container != null)
                    container.Dispose();
            }
            savingFinished = true;
        }
        /// <summary>
        /// Public and mutable; its current value names the container used by every save.
        /// </summary>
        public static string SaveGameContainerName = "AphelionEp2";
        /// <summary>
        /// Sets up a new session based on a save-file
        /// </summary>
        /// <param name="savegame">Savegame data</param>
        /// <param name="screenManager">Game screen manager</param>
        /// <param name="gameplayScreen">Gameplay screen</param>
        public static void LoadSession(SaveGameData savegame, ScreenManager screenManager, GameplayScreen gameplayScreen, GameMode mode)
        {
            EndSession();
            singleton = new Session(screenManager, gameplayScreen);
            // The save's lists are assigned as they are, so later removals append to the loaded
            // lists.
            singleton.removedMapChests = savegame.RemovedMapChests;
            singleton.removedNpcs = savegame.RemovedNpcs;
            singleton.previousNpcPositions = savegame.PreviousNpcPositions;
            singleton.party = new Party(savegame.Party, SessionContent);
            singleton.removedCutsceneEvents = savegame.RemovedCutsceneEvents;
            singleton.removedDialogueEvents = savegame.RemovedDialogueEvents;
            singleton.mapsAlreadyEntered = savegame.MapsAlreadyEntered;
            singleton.timePlayed = new TimeSpan(savegame.HoursPlayed, savegame.MinutesPlayed, savegame.SecondsPlayed);
            singleton.timesGameFinished = savegame.TimesGameFinished;
            singleton.gameMode = mode;

            // Loads synchronously with no portal. The saved leader state below is applied
            // afterwards, to the loaded map's leader position.
            ChangeMap(savegame.CurrentMap, null, false);
            
            if (savegame.NewGame == false)
            {
                TileEngine.PartyLeaderPosition.TilePosition = savegame.PartyLeaderPosition.TilePosition;
                TileEngine.PartyLeaderPosition.TileOffset = savegame.PartyLeaderPosition.TileOffset;
                TileEngine.PartyLeaderPosition.Direction = savegame.PartyLeaderPosition.Direction;
                // The leader character is looked up by name across all players. If no one matches,
                // null is assigned.
                TileEngine.PartyLeaderPosition.Character =
                    singleton.party.AllPlayersFind(p => p.Name.Equals(savegame.PartyLeaderPosition.CharacterName, StringComparison.OrdinalIgnoreCase));
            }
        }
        #endregion

        #region Loading session

        /// <summary>
        /// Initializes game-load phase
        /// </summary>
        public static void LoadGame()
        {
            // Same flow as EncounterSavepoint, but with spEntry cleared so GetDevice opens the
            // load menu. Without an active session nothing happens.
            if (GamerServices.Gamer.SignedInGamers.Count > 0) {
                try {
                    if (singleton != null && !GamerServices.Guide.IsVisible) {
                        singleton.storageDevice = null;
                        string tag = "GetDevice for Player";
                        singleton.spEntry = null;
                        StorageDevice.BeginShowSelector(singleton.GetDevice, tag);
                    }
                } catch (Exception) {
                    ScreenManager.GetScreens()[ScreenManager.GetScreens().Length-1].InputBlocked = false;
                }
            } else {
                GamerServices.Guide.ShowSignIn(1, false);
            }
        }
        private void GetDevice(IAsyncResult result)
        {
            storageDevice = StorageDevice.EndShowSelector(result);
            // A null or disconnected device, such as a cancelled selector, just unblocks the top
            // screen.
            if (storageDevice != null && storageDevice.IsConnected) {
                try {
                    if (spEntry != null) {
                        ScreenManager.AddScreen(new SaveLoadMenu(storageDevice, spEntry));
                        spEntry = null;
                    } else {
                        ScreenManager.AddScreen(new SaveLoadMenu(storageDevice));
                    }
                } catch (ArgumentNullException) {
                    ScreenManager.GetScreens()[ScreenManager.GetScreens().Length - 1].InputBlocked = false;
                    spEntry = null;
                }
            } else {
                ScreenManager.GetScreens()[ScreenManager.GetScreens().Length - 1].InputBlocked = false;
            }

            // Runs whatever the device outcome. It flags MapChangeInProgress when the transition's
            // current dialogue entry carries a savepoint.
            if (MapTransitionCutscene != null && MapTransitionCutscene.Dialogue != null && 
                MapTransitionCutscene.Dialogue.CurrentDialogueEntry != null && 
                MapTransitionCutscene.Dialogue.CurrentDialogueEntry.Savepoint != null) {
                MapTransitionCutscene.Dialogue.MapChangeInProgress = true;
            }

        }
        #endregion

        /// <summary>
        /// Static, so it outlives EndSession. CheckForRandomCombat draws its rolls from this
        /// instance.
        /// </summary>
        private static Random random = new Random();
        public static Random Random { get { return random; } }
    }
}
