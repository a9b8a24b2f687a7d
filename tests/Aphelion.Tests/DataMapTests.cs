/*
 * Checks map collision, the ranges of entries and events, when a door closes, savepoint reach and
 * map cloning, all on objects built in code without the game fixture or content.
 */
using System;
using AphelionData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Aphelion.Tests
{
    public class DataMapTests
    {
        [Fact]
        public void CollisionLayerAndMapEdgesBlock()
        {
            // The collision layer is read row by row: (1, 0) is index 0 × 3 + 1 = 1, which holds 1
            // and blocks, and (2, 1) is index 1 × 3 + 2 = 5, which holds 0 and is free.
            Map map = new Map { MapDimensions = new Point(3, 2), CollisionLayer = new[] { 0, 1, 0, 0, 0, 0 } };
            Assert.True(map.IsBlocked(1, 0));
            Assert.False(map.IsBlocked(new Point(2, 1)));
            // Coordinates outside the map block: x of −1, x equal to the width 3, and y equal to
            // the height 2.
            Assert.True(map.IsBlocked(-1, 0));
            Assert.True(map.IsBlocked(3, 1));
            Assert.True(map.IsBlocked(0, 2));
        }

        [Fact]
        public void EntryRangeDefaultsToItsTile()
        {
            // With no range set, the end defaults to the position, so the entry covers only (4,
            // 5).
            MapEntry<Chest> entry = new MapEntry<Chest> { MapPosition = new Point(4, 5) };
            Assert.Equal(new Point(4, 5), entry.MapPositionRangeEnd);
            Assert.True(entry.PositionInRange(new Point(4, 5)));
            Assert.False(entry.PositionInRange(new Point(5, 5)));
        }

        [Fact]
        public void EntryRangeIsInclusive()
        {
            MapEntry<Door> entry = new MapEntry<Door> { MapPosition = new Point(2, 2), MapPositionRangeStart = new Point(2, 2), MapPositionRangeEnd = new Point(3, 4) };
            // The range end is inclusive: (3, 4) is in, and the tile one row below it is out.
            Assert.True(entry.PositionInRange(new Point(3, 4)));
            Assert.False(entry.PositionInRange(new Point(3, 5)));
        }

        [Fact]
        public void EventRangesDefaultToTheirPosition()
        {
            DialogueEvent d = new DialogueEvent { Position = new Point(1, 1) };
            // The dialogue event has no range end and covers only its own tile; the cutscene
            // event's end, (1, 3), takes in (1, 2).
            CutsceneEvent c = new CutsceneEvent { Position = new Point(1, 1), PositionRangeEnd = new Point(1, 3) };
            Assert.True(d.PositionInRange(new Point(1, 1)));
            Assert.False(d.PositionInRange(new Point(1, 2)));
            Assert.True(c.PositionInRange(new Point(1, 2)));
        }

        [Fact]
        public void DoorClosesOnlyBeyondReach()
        {
            Door door = new Door { Sprite = new AnimatingSprite() };
            MapEntry<Door> entry = new MapEntry<Door> { MapPosition = new Point(5, 5) };
            door.OpenDoor();
            Assert.True(door.IsOpen);
            // From the door at (5, 5), a player 3 tiles away keeps it open, and one 4 tiles away
            // lets it close.
            Assert.False(door.DoorShouldClose(entry, new Point(5, 8)));
            Assert.True(door.DoorShouldClose(entry, new Point(5, 9)));
        }

        [Fact]
        public void SavepointRadiusIsStraightLine()
        {
            SavepointEntry sp = new SavepointEntry { Position = new Point(0, 0) };
            // SavepointCollision leaves out a tile 1 away; with radius 2, (1, 1) lies √2 ≈ 1.41
            // away and is in reach, while (2, 1) lies √5 ≈ 2.24 away and is not.
            Assert.True(sp.PositionInRange(new Point(0, 0), Savepoint.SavepointCollision));
            Assert.False(sp.PositionInRange(new Point(1, 0), Savepoint.SavepointCollision));
            Assert.True(sp.PositionInRange(new Point(1, 1), 2f));
            Assert.False(sp.PositionInRange(new Point(2, 1), 2f));
        }

        [Fact]
        public void CloneHasItsOwnLists()
        {
            Map map = new Map { Portals = { new Portal { Name = "Gate" } } };
            map.ChestEntries.Add(new MapEntry<Chest>());
            // The clone has its own chest and NPC lists, so clearing or adding there leaves the
            // original with one chest and no NPCs; the clone still finds the Gate portal by name.
            Map clone = (Map)map.Clone();
            clone.ChestEntries.Clear();
            clone.NpcPositions.Add(new PlayerPosition());
            Assert.Single(map.ChestEntries);
            Assert.Empty(map.NpcPositions);
            Assert.Equal("Gate", clone.FindPortal("Gate").Name);
        }
    }
}
