using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A map, loaded from Maps\. Eight tile layers (row-major, MapDimensions.X * MapDimensions.Y
    /// indices into the tile sheet, -1 for none) match TileEngine.DrawLayers' flags: Layer1 to
    /// Layer3 are drawn under the characters, Layer4 to Layer8 over them. A layer may be left out.
    /// </summary>
    public class Map : ContentObject
    {
        /// <summary>
        /// Size in tiles.
        /// </summary>
        public Point MapDimensions { get; set; }

        /// <summary>
        /// Size of a tile in pixels.
        /// </summary>
        public Point TileSize { get; set; }

        /// <summary>
        /// Tile sheet under Textures\Maps\; tiles are numbered from 0, left to right, top to bottom.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string TextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D Texture { get; set; }

        [ContentSerializer(Optional = true)]
        public int[] Layer1 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer2 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer3 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer4 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer5 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer6 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer7 { get; set; }
        [ContentSerializer(Optional = true)]
        public int[] Layer8 { get; set; }

        /// <summary>
        /// One value per tile; anything but 0 blocks it.
        /// </summary>
        public int[] CollisionLayer { get; set; }

        /// <summary>
        /// Where the party starts when it enters the map without a portal.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Point SpawnMapPosition { get; set; }

        [ContentSerializer(Optional = true)]
        public string MusicCueName { get; set; }

        [ContentSerializer(Optional = true)]
        public bool ShowMiniMap { get; set; }

        /// <summary>
        /// A cutscene under Cutscenes\ played the first time the map is entered.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string CutsceneOnFirstEnter { get; set; }

        [ContentSerializer(Optional = true)]
        public bool BlackScreenOnFirstEnter { get; set; }

        /// <summary>
        /// Combat background under Textures\Maps\Combat\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string CombatTextureName { get; set; }

        /// <summary>
        /// Cutscenes under Cutscenes\ drawn over and under the combat.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string CombatTopmostLayerName { get; set; }

        [ContentSerializer(Optional = true)]
        public string CombatUnderneathLayerName { get; set; }

        [ContentSerializer(Optional = true)]
        public RandomCombat RandomCombat { get; set; }

        [ContentSerializer(Optional = true)]
        public List<Portal> Portals { get; set; } = new List<Portal>();

        /// <summary>
        /// Portal tiles; ContentName is the Name of one of Portals.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<MapEntry<Portal>> PortalEntries { get; set; } = new List<MapEntry<Portal>>();

        /// <summary>
        /// Chests under Maps\Chests\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<MapEntry<Chest>> ChestEntries { get; set; } = new List<MapEntry<Chest>>();

        /// <summary>
        /// Doors under Maps\Doors\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<MapEntry<Door>> DoorEntries { get; set; } = new List<MapEntry<Door>>();

        /// <summary>
        /// NPCs under Characters\Npcs\ standing on the map.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<MapEntry<Npc>> NpcEntries { get; set; } = new List<MapEntry<Npc>>();

        /// <summary>
        /// NPCs under Characters\Npcs\ that dialogues can bring onto the map.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> HiddenNpcContentNames { get; set; } = new List<string>();

        [ContentSerializer(Optional = true)]
        public List<SavepointEntry> Savepoints { get; set; } = new List<SavepointEntry>();

        [ContentSerializer(Optional = true)]
        public List<DialogueEvent> DialogueEvents { get; set; } = new List<DialogueEvent>();

        [ContentSerializer(Optional = true)]
        public List<CutsceneEvent> CutsceneEvents { get; set; } = new List<CutsceneEvent>();

        /// <summary>
        /// Dialogues under Dialogues\ the map's events play (matched by DialogueName).
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> DialogueContentNames { get; set; } = new List<string>();

        /// <summary>
        /// Cutscenes under Cutscenes\ the map's events play (matched by Name).
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> CutsceneContentNames { get; set; } = new List<string>();

        /// <summary>
        /// Cutscenes under Cutscenes\ that play over the map while it is shown (clouds, light);
        /// the tile engine updates and draws MovingLayers.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> MovingLayerNames { get; set; } = new List<string>();

        [ContentSerializerIgnore]
        public List<PlayerPosition> NpcPositions { get; set; } = new List<PlayerPosition>();

        [ContentSerializerIgnore]
        public List<Npc> HiddenNpcList { get; set; } = new List<Npc>();

        [ContentSerializerIgnore]
        public List<Dialogue> Dialogues { get; set; } = new List<Dialogue>();

        [ContentSerializerIgnore]
        public List<Cutscene> Cutscenes { get; set; } = new List<Cutscene>();

        [ContentSerializerIgnore]
        public List<Cutscene> MovingLayers { get; set; } = new List<Cutscene>();

        /// <summary>
        /// The fade a dialogue is playing over the map, if any.
        /// </summary>
        [ContentSerializerIgnore]
        public Cutscene FadingLayer { get; set; }

        /// <summary>
        /// True for tiles outside the map and tiles the collision layer blocks.
        /// </summary>
        public bool IsBlocked(int x, int y)
        {
            if (x < 0 || y < 0 || x >= MapDimensions.X || y >= MapDimensions.Y)
                return true;
            return CollisionLayer[y * MapDimensions.X + x] != 0;
        }

        public bool IsBlocked(Point mapPosition)
        {
            return IsBlocked(mapPosition.X, mapPosition.Y);
        }

        public Portal FindPortal(string name)
        {
            return Portals.Find(portal => portal.Name == name);
        }

        /// <summary>
        /// Loads from mapContent the tile sheet, chests, doors (one copy each), NPCs, savepoints,
        /// random-combat monsters, dialogues and cutscenes, and builds NpcPositions from
        /// NpcEntries. Dialogue and cutscene textures shared by all maps come from sessionContent.
        /// </summary>
        public void LoadContent(ContentManager mapContent, ContentManager sessionContent)
        {
            if (!String.IsNullOrEmpty(TextureName))
                Texture = mapContent.Load<Texture2D>(Path.Combine(@"Textures\Maps", TextureName));
            foreach (MapEntry<Portal> entry in PortalEntries)
                entry.Content = FindPortal(entry.ContentName);
            foreach (MapEntry<Chest> entry in ChestEntries)
            {
                entry.LoadContent(mapContent, @"Maps\Chests");
                entry.Content.LoadContent(mapContent);
            }
            foreach (MapEntry<Door> entry in DoorEntries)
            {
                entry.LoadContent(mapContent, @"Maps\Doors");
                entry.Content = (Door)entry.Content.Clone();
                entry.Content.LoadContent(mapContent);
            }
            NpcPositions.Clear();
            foreach (MapEntry<Npc> entry in NpcEntries)
            {
                entry.LoadContent(mapContent, @"Characters\Npcs");
                entry.Content.LoadMapContent(mapContent);
                NpcPositions.Add(new PlayerPosition { Npc = entry.Content, Character = entry.Content, TilePosition = entry.MapPosition });
            }
            HiddenNpcList = HiddenNpcContentNames.ConvertAll(name =>
            {
                Npc npc = mapContent.Load<Npc>(Path.Combine(@"Characters\Npcs", name));
                npc.LoadMapContent(mapContent);
                return npc;
            });
            foreach (SavepointEntry entry in Savepoints)
                if (entry.Savepoint != null)
                    entry.Savepoint.LoadContent(mapContent);
            if (RandomCombat != null)
                RandomCombat.LoadContent(mapContent);
            Dialogues = DialogueContentNames.ConvertAll(name =>
            {
                Dialogue dialogue = mapContent.Load<Dialogue>(Path.Combine("Dialogues", name)).Clone();
                dialogue.LoadContent(sessionContent);
                return dialogue;
            });
            Cutscenes = CutsceneContentNames.ConvertAll(name => loadCutscene(name, mapContent, sessionContent));
            MovingLayers = MovingLayerNames.ConvertAll(name => loadCutscene(name, mapContent, sessionContent));
        }

        private static Cutscene loadCutscene(string name, ContentManager mapContent, ContentManager sessionContent)
        {
            Cutscene cutscene = mapContent.Load<Cutscene>(Path.Combine("Cutscenes", name));
            cutscene.AssetName = Path.Combine("Cutscenes", name);
            cutscene.LoadContent(mapContent, sessionContent);
            return cutscene;
        }

        /// <summary>
        /// A copy with its own lists, so removing entries or positions leaves the loaded map as it is.
        /// </summary>
        public override object Clone()
        {
            Map map = (Map)base.Clone();
            map.Portals = new List<Portal>(Portals);
            map.PortalEntries = new List<MapEntry<Portal>>(PortalEntries);
            map.ChestEntries = new List<MapEntry<Chest>>(ChestEntries);
            map.DoorEntries = new List<MapEntry<Door>>(DoorEntries);
            map.NpcEntries = new List<MapEntry<Npc>>(NpcEntries);
            map.NpcPositions = new List<PlayerPosition>(NpcPositions);
            map.HiddenNpcList = new List<Npc>(HiddenNpcList);
            map.Savepoints = new List<SavepointEntry>(Savepoints);
            map.DialogueEvents = new List<DialogueEvent>(DialogueEvents);
            map.CutsceneEvents = new List<CutsceneEvent>(CutsceneEvents);
            map.Dialogues = new List<Dialogue>(Dialogues);
            map.Cutscenes = new List<Cutscene>(Cutscenes);
            map.MovingLayers = new List<Cutscene>(MovingLayers);
            return map;
        }
    }
}
