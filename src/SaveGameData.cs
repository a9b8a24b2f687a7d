/*
 * Builds a snapshot of the running game from the live party, removed map assets, NPC positions,
 * play time and the leader's position, for the XML serializer to write out. The main constructor
 * takes one of two paths: a normal save copies every list and the position as given, while a
 * new-game-plus save restarts at the start map named in the content-loaded game start description
 * and drops most progress. NpcSaveData holds an asset name and two integer positions.
 */
using System;
using System.Collections.Generic;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// SaveGameData holds the information necessary to load the game
    /// to the save point.
    /// Data members are public because private data members don't persist
    /// using the simple XML serializer.
    /// </summary>
    public class SaveGameData
    {
        public PartySaveData Party;
        public int HoursPlayed;
        public int MinutesPlayed;
        public int SecondsPlayed;
        public string CurrentMap;
        public ExtendedPlayerPositionSaveData PartyLeaderPosition;
        public int TimesGameFinished;
        /// <summary>
        /// These lists start empty rather than null, so a serializer-created instance and the
        /// AddRange calls below always have a list to fill.
        /// </summary>
        public List<RemovedMapChestSaveData> RemovedMapChests = new List<RemovedMapChestSaveData>();
        public List<RemovedMapAssetSaveData> RemovedNpcs = new List<RemovedMapAssetSaveData>();
        public List<RemovedMapAssetSaveData> RemovedDialogueEvents = new List<RemovedMapAssetSaveData>();
        public List<RemovedMapAssetSaveData> RemovedCutsceneEvents = new List<RemovedMapAssetSaveData>();
        public List<NpcPlayerPositionSaveData> PreviousNpcPositions = new List<NpcPlayerPositionSaveData>();
        public List<string> MapsAlreadyEntered = new List<string>();
        public string Description;
        public bool NewGame;

        public GameMode GameMode;

        // For XML Serializer
        public SaveGameData()
        { }

        public SaveGameData(Party party, List<RemovedMapChestSaveData> removedChestEntries,
            List<RemovedMapAssetSaveData> removedNpcs, List<RemovedMapAssetSaveData> removedDialogueEvents,
            List<RemovedMapAssetSaveData> removedCutsceneEvents,
            List<NpcPlayerPositionSaveData> previousNpcPositions,
            List<string> mapsAlreadyEntered, int hoursPlayed, int minutesPlayed, int secondsPlayed,
            int timesGameFinished, string mapAssetName, PlayerPosition partyLeaderPosition,
            string description, bool newGamePlus, GameMode gameMode)
        {
            // Stays null on a normal save; PartySaveData gets it only to rebuild the party from
            // the starting player names on new game plus.
            List<string> startingPlayerNames = null;

            if (newGamePlus)
            {
                GameStartDescription gameStartDescription = Session.ScreenManager.Game.Content.Load<GameStartDescription>("MainGameDescription");
                startingPlayerNames = gameStartDescription.PlayerContentNames;
                // Counts the run just completed: a save made with timesGameFinished of 1 records
                // 2.
                TimesGameFinished = timesGameFinished + 1;
                // On this path PartyLeaderPosition is never set and stays null, and the NPC,
                // dialogue, cutscene and entered-map lists stay empty, so those parts of the world
                // reset.
                CurrentMap = gameStartDescription.MapContentName;
                HoursPlayed = hoursPlayed;
                MinutesPlayed = minutesPlayed;
                SecondsPlayed = secondsPlayed;
                NewGame = true;
                // But the removed map entries are kept so the player can
                // still win true equipment
                foreach (RemovedMapChestSaveData saveData in removedChestEntries)
                {
                    // Only chests whose content name contains the case-sensitive text "DataDisc"
                    // stay removed; every other chest is available again.
                    if (saveData.ContentName.Contains("DataDisc"))
                    {
                        RemovedMapChests.Add(saveData);
                    }
                }
            }
            else
            {
                // List.AddRange throws ArgumentNullException on a null list, so a normal save
                // needs every list argument to be non-null.
                RemovedMapChests.AddRange(removedChestEntries);
                RemovedNpcs.AddRange(removedNpcs);
                RemovedDialogueEvents.AddRange(removedDialogueEvents);
                RemovedCutsceneEvents.AddRange(removedCutsceneEvents);
                PreviousNpcPositions.AddRange(previousNpcPositions);
                MapsAlreadyEntered.AddRange(mapsAlreadyEntered);
                HoursPlayed = hoursPlayed;
                MinutesPlayed = minutesPlayed;
                SecondsPlayed = secondsPlayed;
                TimesGameFinished = timesGameFinished;
                CurrentMap = mapAssetName;
                PartyLeaderPosition = new ExtendedPlayerPositionSaveData(partyLeaderPosition);
            }
            // Both paths set the game mode, description and party.
            GameMode = gameMode;
            Description = description;
            Party = new PartySaveData(party, startingPlayerNames, newGamePlus);
        }
    }

    /// <summary>
    /// The public fields and parameterless constructor let the XML serializer write and rebuild it.
    /// </summary>
    public class NpcSaveData
    {
        public string AssetName;
        public int EventsOnClickPos;
        public int ConcurrentEventsPos;

        public NpcSaveData()
        { }

        public NpcSaveData(string assetName, int eventsOnClickPos, int concurrentEventsPos)
        {
            AssetName = assetName;
            EventsOnClickPos = eventsOnClickPos;
            ConcurrentEventsPos = concurrentEventsPos;
        }
    }
}
