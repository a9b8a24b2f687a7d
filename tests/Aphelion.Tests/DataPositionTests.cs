/*
 * Unit tests of data types that need no running game. They check how a PlayerPosition covers tiles
 * while moving, how it parses a direction, and how its names default. They also check how an
 * NpcEventSet steps through its entries. Each test builds fresh objects and shares nothing.
 */
using System;
using AphelionData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Aphelion.Tests
{
    public class DataPositionTests
    {
        [Fact]
        public void MovingPositionCoversTheTileItEnters()
        {
            // At rest on tile (3,3), the position covers only that tile, so its neighbour (4,3) is
            // out of range.
            PlayerPosition pos = new PlayerPosition { TilePosition = new Point(3, 3) };
            Assert.False(pos.IsMoving);
            Assert.False(pos.InRange(new Point(4, 3)));
            // A 10-pixel offset to the right makes the position moving. It then covers both the
            // tile it leaves, (3,3), and the one it enters, (4,3).
            pos.TileOffset = new Vector2(10, 0);
            Assert.True(pos.IsMoving);
            Assert.True(pos.InRange(new Point(4, 3)));
            Assert.True(pos.InRange(new Point(3, 3)));
        }

        [Fact]
        public void DirectionParsesExactNamesOnly()
        {
            PlayerPosition pos = new PlayerPosition();
            pos.UpdateDirectionFromString("NorthEast");
            Assert.Equal(Direction.NorthEast, pos.Direction);
            // Only exact enum names parse: "west" differs in case and null is no name, so both
            // leave NorthEast in place.
            pos.UpdateDirectionFromString("west");
            pos.UpdateDirectionFromString(null);
            Assert.Equal(Direction.NorthEast, pos.Direction);
        }

        [Fact]
        public void NamesDefaultToTheCharacters()
        {
            Npc npc = new Npc { Name = "Rita" };
            // With no names set, CharacterName and NpcName come from the assigned character and
            // NPC, and setting CharacterName then overrides the character's own.
            PlayerPosition pos = new PlayerPosition { Npc = npc, Character = npc };
            Assert.Equal("Rita", pos.CharacterName);
            Assert.Equal("Rita", pos.NpcName);
            pos.CharacterName = "Other";
            Assert.Equal("Other", pos.CharacterName);
        }

        [Fact]
        public void EventSetRepeatsItsLastEntryUnlessLooping()
        {
            // Traced with two entries, the first switch makes entry 0 current and the second makes
            // entry 1 current. A third switch keeps entry 1, because without Loop the set repeats
            // its last entry. With Loop on, one more switch sets the next position back to 0.
            NpcEventSet set = new NpcEventSet { Entries = { new NpcEvent(), new NpcEvent() } };
            Assert.Same(set.Entries[0], set.NextEntry);
            set.SwitchToNextEntry();
            set.SwitchToNextEntry();
            set.SwitchToNextEntry();
            Assert.Same(set.Entries[1], set.CurrentEntry);
            set.Loop = true;
            set.SwitchToNextEntry();
            Assert.Equal(0, set.NextEntryPos);
        }

        [Fact]
        public void NextEntrySetterMovesThePosition()
        {
            NpcEventSet set = new NpcEventSet { Entries = { new NpcEvent(), new NpcEvent() } };
            // Assigning NextEntry moves the position to that entry's index, here 1, so the next
            // switch makes it current.
            set.NextEntry = set.Entries[1];
            Assert.Equal(1, set.NextEntryPos);
            set.SwitchToNextEntry();
            Assert.Same(set.Entries[1], set.CurrentEntry);
        }
    }
}
