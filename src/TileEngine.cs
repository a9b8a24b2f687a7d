using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Shows the current map, moves the party leader on it and the NPCs, and turns map positions
    /// into screen positions.
    /// </summary>
    public static class TileEngine
    {
        public static Map Map { get; private set; }
        public static Vector2 MapOriginPosition { get; set; }
        public static Viewport Viewport { get; set; }
        public static Vector2 ViewportCenter { get { return new Vector2(Viewport.Width / 2f, Viewport.Height / 2f); } }
        public static PlayerPosition PartyLeaderPosition { get; private set; } = new PlayerPosition();
        public static float PartyLeaderMovementSpeed { get; set; } = 0.15f;
        public static Vector2 MouseControlStart { get; private set; }

        public static void SetMap(Map newMap, Portal startPortal, bool teleport)
        {
            Map = newMap;
        }

        public static void SetMapToNull()
        {
            Map = null;
        }

        public static void Update(GameTime gameTime, bool allowMovement)
        {
        }

        public static void UpdateNpcCutscenes(Vector2 originPosition, GameTime gameTime)
        {
        }

        public static void UpdateMovingLayers(Vector2 originPosition, GameTime gameTime)
        {
        }

        public static Vector2 GetScreenPosition(Point mapPosition)
        {
            return MapOriginPosition + new Vector2(mapPosition.X * Map.TileSize.X, mapPosition.Y * Map.TileSize.Y);
        }

        public static Vector2 GetScreenPosition(PlayerPosition playerPosition)
        {
            return GetScreenPosition(playerPosition.TilePosition) + playerPosition.TileOffset;
        }

        public static bool MoveCharacter(PlayerPosition playerPosition, Vector2 direction, float speed)
        {
            return false;
        }

        public static void DrawLayers(SpriteBatch spriteBatch, bool layer1, bool layer2, bool layer3, bool layer4,
            bool layer5, bool layer6, bool layer7, bool layer8, GameTime gameTime)
        {
        }
    }
}
