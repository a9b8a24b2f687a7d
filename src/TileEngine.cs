using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    /// <summary>
    /// Shows the current map, moves the party leader on it and the NPCs, and turns map positions
    /// into screen positions. Characters walk a tile at a time: TileOffset holds the pixels walked
    /// from TilePosition toward the next tile. The camera follows the leader.
    /// </summary>
    public static class TileEngine
    {
        /// <summary>
        /// The cutscene each NPC plays from its concurrent events.
        /// </summary>
        static readonly Dictionary<Npc, Cutscene> npcCutscenes = new Dictionary<Npc, Cutscene>();

        public static Map Map { get; private set; }

        /// <summary>
        /// Screen position of the top-left corner of tile (0, 0).
        /// </summary>
        public static Vector2 MapOriginPosition { get; set; }
        public static Viewport Viewport { get; set; }
        public static Vector2 ViewportCenter { get { return new Vector2(Viewport.Width / 2f, Viewport.Height / 2f); } }
        public static PlayerPosition PartyLeaderPosition { get; private set; } = new PlayerPosition();

        /// <summary>
        /// Pixels per frame; dialogues move the camera and characters at this speed too.
        /// </summary>
        public static float PartyLeaderMovementSpeed { get; set; } = 4f;

        /// <summary>
        /// Where walking by mouse started. The leader walks by keyboard only, so it stays
        /// Vector2.Zero and the Hud draws no cursor.
        /// </summary>
        public static Vector2 MouseControlStart { get; private set; }

        /// <summary>
        /// Shows newMap with the leader (the first active player unless one is set) on the landing
        /// tile of startPortal, or on the map's spawn tile without one. A teleported leader is set
        /// down facing south; otherwise it keeps its direction.
        /// </summary>
        public static void SetMap(Map newMap, Portal startPortal, bool teleport)
        {
            Map = newMap;
            npcCutscenes.Clear();
            if (PartyLeaderPosition.Character == null)
                PartyLeaderPosition.Character = Session.Party.ActivePlayers[0];
            PartyLeaderPosition.TilePosition = startPortal == null ? newMap.SpawnMapPosition : startPortal.LandingMapPosition;
            PartyLeaderPosition.TileOffset = Vector2.Zero;
            if (teleport)
                PartyLeaderPosition.Direction = Direction.South;
            foreach (Cutscene layer in newMap.MovingLayers)
                CutsceneEngine.Initialize(layer, true);
            CenterOnPartyLeader();
        }

        /// <summary>
        /// Drops the map and the leader (the session has ended).
        /// </summary>
        public static void SetMapToNull()
        {
            Map = null;
            PartyLeaderPosition = new PlayerPosition();
            npcCutscenes.Clear();
        }

        /// <summary>
        /// Walks the leader (if allowed), then moves the camera with it and plays the NPCs'
        /// events and the moving layers. Stops at once when the leader set off an event, since a
        /// portal loads the next map on another thread.
        /// </summary>
        public static void Update(GameTime gameTime, bool allowMovement)
        {
            if (Map == null)
                return;
            Vector2 originPosition = MapOriginPosition;
            if (allowMovement && UpdatePartyLeader())
                return;
            CenterOnPartyLeader();
            UpdateNpcCutscenes(originPosition, gameTime);
            UpdateMovingLayers(originPosition, gameTime);
        }

        /// <summary>
        /// Walks the leader by the movement actions held (it turns even when the way is blocked),
        /// and on each tile reached checks savepoints, events and random combat; standing still,
        /// the action key uses what the leader faces. True when an event was set off.
        /// </summary>
        static bool UpdatePartyLeader()
        {
            PlayerPosition leader = PartyLeaderPosition;
            Point step = leader.IsMoving ? Sign(leader.TileOffset) : new Point(
                (InputManager.IsActionPressed(Action.MoveCharacterRight) ? 1 : 0) - (InputManager.IsActionPressed(Action.MoveCharacterLeft) ? 1 : 0),
                (InputManager.IsActionPressed(Action.MoveCharacterDown) ? 1 : 0) - (InputManager.IsActionPressed(Action.MoveCharacterUp) ? 1 : 0));
            if (!leader.IsMoving && step != Point.Zero)
            {
                leader.Direction = DirectionOf(step);
                step = FreeStep(leader.TilePosition, step);
            }
            if (step == Point.Zero)
                return InputManager.IsActionTriggered(Action.Action) && Session.EncounterTileAction(leader.TilePosition, leader.Direction);

            Point previousPosition = leader.TilePosition;
            if (!Step(leader, step, PartyLeaderMovementSpeed))
                return false;
            Session.DistanceCoveredSinceCombat++;
            Session.CheckForSavepoint(leader.TilePosition, previousPosition);
            if (Session.CheckForEvent(leader.TilePosition))
                return true;
            if (!Session.CheckForRandomCombat(Map.RandomCombat))
                return false;
            Session.DistanceCoveredSinceCombat = 0;
            return true;
        }

        /// <summary>
        /// The step toward a neighbouring tile: itself when that tile is free, for a blocked
        /// diagonal a free straight part of it, else none.
        /// </summary>
        static Point FreeStep(Point from, Point step)
        {
            foreach (Point s in new[] { step, new Point(step.X, 0), new Point(0, step.Y) })
            {
                Point to = new Point(from.X + s.X, from.Y + s.Y);
                if (s != Point.Zero && !Map.IsBlocked(to) && !Session.EncounterTile(to))
                    return s;
            }
            return Point.Zero;
        }

        /// <summary>
        /// Moves a character speed pixels toward the neighbouring tile in step; true when it has
        /// arrived there (it then stands on that tile).
        /// </summary>
        static bool Step(PlayerPosition position, Point step, float speed)
        {
            Vector2 offset = position.TileOffset + new Vector2(step.X, step.Y) * speed;
            if (Math.Abs(offset.X) < Map.TileSize.X && Math.Abs(offset.Y) < Map.TileSize.Y)
            {
                position.TileOffset = offset;
                return false;
            }
            position.TilePosition = new Point(position.TilePosition.X + step.X, position.TilePosition.Y + step.Y);
            position.TileOffset = Vector2.Zero;
            return true;
        }

        static Point Sign(Vector2 v)
        {
            return new Point(Math.Sign(v.X), Math.Sign(v.Y));
        }

        /// <summary>
        /// North is up (-Y), East is right (+X).
        /// </summary>
        static Direction DirectionOf(Point step)
        {
            string name = (step.Y < 0 ? "North" : step.Y > 0 ? "South" : "") + (step.X > 0 ? "East" : step.X < 0 ? "West" : "");
            return (Direction)Enum.Parse(typeof(Direction), name);
        }

        /// <summary>
        /// Puts the leader in the middle of the screen, but keeps the map's edges at the screen's
        /// (a map smaller than the screen is centred).
        /// </summary>
        static void CenterOnPartyLeader()
        {
            Vector2 tile = new Vector2(Map.TileSize.X, Map.TileSize.Y);
            Vector2 leader = GetScreenPosition(PartyLeaderPosition) - MapOriginPosition + tile / 2;
            Vector2 mapSize = new Vector2(Map.MapDimensions.X, Map.MapDimensions.Y) * tile;
            MapOriginPosition = new Vector2(CameraOrigin(Viewport.Width, mapSize.X, leader.X), CameraOrigin(Viewport.Height, mapSize.Y, leader.Y));
        }

        static float CameraOrigin(float screen, float map, float leader)
        {
            if (map <= screen)
                return (float)Math.Round((screen - map) / 2);
            return (float)Math.Round(MathHelper.Clamp(screen / 2 - leader, screen - map, 0));
        }

        /// <summary>
        /// Plays the concurrent events of the NPCs on the map one after another while they are
        /// enabled; images follow the camera's move since originPosition.
        /// </summary>
        public static void UpdateNpcCutscenes(Vector2 originPosition, GameTime gameTime)
        {
            if (Map == null)
                return;
            foreach (PlayerPosition position in Map.NpcPositions.ToArray())
            {
                Npc npc = position.Npc;
                if (npc == null || !npc.ConcurrentEventsEnabled || npc.ConcurrentEventsSet == null)
                    continue;
                Cutscene cutscene;
                if (!npcCutscenes.TryGetValue(npc, out cutscene) || cutscene.Finished)
                {
                    if (npc.ConcurrentEventsSet.NextEntry == null)
                        continue;
                    npc.ConcurrentEventsSet.SwitchToNextEntry();
                    cutscene = npc.ConcurrentEventsSet.CurrentEntry.Cutscene.Clone() as Cutscene;
                    CutsceneEngine.Initialize(cutscene, false);
                    npcCutscenes[npc] = cutscene;
                }
                CutsceneEngine.Update(cutscene, MapOriginPosition - originPosition, gameTime);
            }
        }

        /// <summary>
        /// Plays the map's moving layers; images follow the camera's move since originPosition.
        /// </summary>
        public static void UpdateMovingLayers(Vector2 originPosition, GameTime gameTime)
        {
            if (Map == null)
                return;
            foreach (Cutscene layer in Map.MovingLayers)
                CutsceneEngine.Update(layer, MapOriginPosition - originPosition, gameTime);
        }

        public static Vector2 GetScreenPosition(Point mapPosition)
        {
            return MapOriginPosition + new Vector2(mapPosition.X * Map.TileSize.X, mapPosition.Y * Map.TileSize.Y);
        }

        public static Vector2 GetScreenPosition(PlayerPosition playerPosition)
        {
            return GetScreenPosition(playerPosition.TilePosition) + playerPosition.TileOffset;
        }

        /// <summary>
        /// Walks a character (for dialogues) toward direction, one tile at a time, finishing a
        /// tile it has begun. False when it has nowhere to go: direction zero and standing on a
        /// tile. Scripted walks ignore collision.
        /// </summary>
        public static bool MoveCharacter(PlayerPosition playerPosition, Vector2 direction, float speed)
        {
            Point step = playerPosition.IsMoving ? Sign(playerPosition.TileOffset) : Sign(direction);
            if (step == Point.Zero)
                return false;
            if (!playerPosition.IsMoving)
                playerPosition.Direction = DirectionOf(step);
            Step(playerPosition, step, speed);
            return true;
        }

        /// <summary>
        /// Draws the visible tiles of the flagged layers (an index into the tile sheet, -1 for
        /// none). With layer 8, the top pass, the moving layers, the NPCs' event cutscenes and a
        /// dialogue's fade follow. Needs a begun batch.
        /// </summary>
        public static void DrawLayers(SpriteBatch spriteBatch, bool layer1, bool layer2, bool layer3, bool layer4,
            bool layer5, bool layer6, bool layer7, bool layer8, GameTime gameTime)
        {
            bool[] flags = { layer1, layer2, layer3, layer4, layer5, layer6, layer7, layer8 };
            int[][] layers = { Map.Layer1, Map.Layer2, Map.Layer3, Map.Layer4, Map.Layer5, Map.Layer6, Map.Layer7, Map.Layer8 };
            Point size = Map.TileSize;
            int tilesPerRow = Map.Texture.Width / size.X;
            int firstX = Math.Max(0, (int)(-MapOriginPosition.X / size.X)), lastX = Math.Min(Map.MapDimensions.X - 1, (int)((Viewport.Width - MapOriginPosition.X) / size.X));
            int firstY = Math.Max(0, (int)(-MapOriginPosition.Y / size.Y)), lastY = Math.Min(Map.MapDimensions.Y - 1, (int)((Viewport.Height - MapOriginPosition.Y) / size.Y));
            for (int i = 0; i < layers.Length; i++)
            {
                if (!flags[i] || layers[i] == null)
                    continue;
                for (int y = firstY; y <= lastY; y++)
                {
                    for (int x = firstX; x <= lastX; x++)
                    {
                        int tile = layers[i][y * Map.MapDimensions.X + x];
                        if (tile >= 0)
                            spriteBatch.Draw(Map.Texture, GetScreenPosition(new Point(x, y)),
                                new Rectangle(tile % tilesPerRow * size.X, tile / tilesPerRow * size.Y, size.X, size.Y), Color.White);
                    }
                }
            }
            if (!layer8)
                return;
            foreach (Cutscene layer in Map.MovingLayers)
                CutsceneEngine.Draw(layer, false, spriteBatch, gameTime);
            foreach (Cutscene cutscene in npcCutscenes.Values)
                CutsceneEngine.Draw(cutscene, false, spriteBatch, gameTime);
            if (Map.FadingLayer != null)
                CutsceneEngine.Draw(Map.FadingLayer, false, spriteBatch, gameTime);
        }
    }
}
