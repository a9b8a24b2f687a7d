/*
 * Builds and shows a radar-style minimap of the current tile map. Initialize tags every tile with
 * which orthogonal neighbours are blocked and builds small 5-pixel sprites. On the next Render the
 * whole map is baked once into one texture, one sprite per tile, and then every sprite except the
 * plain wall tile is released. After that, each Render copies a square window around the party
 * leader from that texture into a stencil-masked render target, and Draw stretches that target and
 * a frame onto the screen. All state lives in static fields, so LoadContent and Initialize must
 * run before Render, and Render before Draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Aphelion
{
    /// <summary>
    /// Holds one minimap for the whole process in static fields; a new map needs Initialize again,
    /// which rebuilds the flags and sprites and clears isBaked.
    /// </summary>
    static class MiniMap
    {
        /// <summary>
        /// Edge length in pixels of one map tile on the baked minimap, so an X by Y map bakes to 5X
        /// by 5Y pixels; the fixed pixel indices 4 and tileLength - 5 in SetUpTextures hit tile
        /// corners only for this width of 5.
        /// </summary>
        const int miniMapTileSize = 5;
        /// <summary>
        /// Hides the minimap without discarding any state; Draw and Render both return early while
        /// it is false, and Initialize and Deactivate do not touch it.
        /// </summary>
        public static bool Visible { get { return visible; } set { visible = value; } }
        static bool visible = true;
        /// <summary>
        /// Bit flags stored per tile: the four low bits say which orthogonal neighbour is blocked,
        /// and Diagonal marks a tile on a stair-step wall so it is drawn as a triangle or as plain
        /// floor instead of an edge or corner sprite. For example Left | Down is 1 + 8 = 9.
        /// </summary>
        public enum Blocking
        {
            Left = 1, Right = 2, Up = 4, Down = 8, Diagonal = 16
        }
        /// <summary>
        /// Stops Draw and Render without releasing any texture; Initialize switches the minimap on
        /// again.
        /// </summary>
        public static void Deactivate()
        {
            isActive = false;
        }
        /// <summary>
        /// Map pass state: lets the map through only where the stencil is still 0, that is where
        /// the mask pass wrote nothing.
        /// </summary>
        static DepthStencilState stencilKeepIfZero;
        /// <summary>
        /// Mask pass state: writes 1 into the stencil for every mask pixel that survives the alpha
        /// test.
        /// </summary>
        static DepthStencilState stencilAlways;
        /// <summary>
        /// Created in CreateMinimapTexture and configured in Render for the mask pass only.
        /// </summary>
        static AlphaTestEffect alphaTestEffect;
        /// <summary>
        /// Top-left pixel of the window cut from miniMapTexture, recomputed on every Render.
        /// </summary>
        static Vector2 miniMapArea;
        /// <summary>
        /// Player marker rectangle in window pixels, that is relative to miniMapArea.
        /// </summary>
        static Rectangle PlayerPosition;
        /// <summary>
        /// Square output of Render, sourceSize pixels per side with a stencil buffer; Draw scales
        /// it onto the screen.
        /// </summary>
        static RenderTarget2D miniMapRenderTarget;
        /// <summary>
        /// Side of the square window: 400 pixels, or less when the baked map is smaller.
        /// </summary>
        static int sourceSize;
        /// <summary>
        /// Set by Initialize and cleared by Deactivate; Draw and Render do nothing while it is
        /// false.
        /// </summary>
        static bool isActive = false;
        /// <summary>
        /// False until Render has baked the map and released the sprites; Initialize resets it so a
        /// new map is baked on the next Render.
        /// </summary>
        static bool isBaked;
        /// <summary>
        /// Loaded in LoadContent; its fully transparent pixels (alpha 0) are where the map is
        /// hidden, all other pixels let it through.
        /// </summary>
        static Texture2D stencilMaskTexture;
        /// <summary>
        /// Drawn over the minimap in Draw with the same rectangle and tint.
        /// </summary>
        static Texture2D frameTexture;
        /// <summary>
        /// One Blocking value per tile, row-major with index y * width + x, filled by
        /// calculateSurroundingTiles.
        /// </summary>
        static Blocking[] surroundingTiles;
        /// <summary>
        /// Window size in tiles; only AdjustRange changes it.
        /// </summary>
        static Point miniMapRange;
        /// <summary>
        /// Set by Initialize from the viewport width on both axes.
        /// </summary>
        static Vector2 miniMapScreenSize;
        /// <summary>
        /// The whole map baked once by CreateMinimapTexture; it is the render target itself,
        /// disposed when a newer bake replaces it.
        /// </summary>
        static Texture2D miniMapTexture;

        /// <summary>
        /// 5 by 5 tile sprites built by SetUpTextures; miniMapBlocked stays alive after baking
        /// because Render draws the player marker with it, the others are disposed by
        /// ReleaseTextures.
        /// </summary>
        static Texture2D miniMapBlocked;
        static Texture2D miniMapNotBlocked;
        static Texture2D miniMapPlayerPosition;
        static Texture2D miniMapDoor;

        /// <summary>
        /// Sprites for wall tiles on a stair-step wall: the named half is wall colour, the rest
        /// floor colour.
        /// </summary>
        static Texture2D upperLeftTriangle;
        static Texture2D upperRightTriangle;
        static Texture2D lowerLeftTriangle;
        static Texture2D lowerRightTriangle;

        /// <summary>
        /// Wall sprites with one floor pixel in the corner opposite the named one, so upperLeftEdge
        /// has its bottom-right pixel in floor colour.
        /// </summary>
        static Texture2D upperLeftEdge;
        static Texture2D upperRightEdge;
        static Texture2D lowerLeftEdge;
        static Texture2D lowerRightEdge;

        /// <summary>
        /// Floor sprites with one wall pixel in the named corner, where the two blocked neighbours
        /// meet.
        /// </summary>
        static Texture2D lowerRightCorner;
        static Texture2D lowerLeftCorner;
        static Texture2D upperRightCorner;
        static Texture2D upperLeftCorner;

        /// <summary>
        /// Colours are RGBA: the two map colours carry alpha 200 of 255, while the marker and door
        /// colours are opaque.
        /// </summary>
        static Color miniMapBlockedColor = new Color(7, 72, 180, 200);
        static Color miniMapNotBlockedColor = new Color(97, 153, 248, 200);
        static Color miniMapPlayerPositionColor = new Color(200, 35, 30, 255);
        static Color miniMapDoorColor = new Color(174, 145, 12, 255);


        /// <summary>
        /// Returns the flags of one tile, or 0 (no blocked neighbours) for any position outside the
        /// map, so callers can probe around border tiles without their own bounds checks. It reads
        /// TileEngine.Map's dimensions, so surroundingTiles must have been built for that same map.
        /// </summary>
        public static Blocking GetTileValue(Point mapPosition)
        {
            int width = TileEngine.Map.MapDimensions.X;
            int height = TileEngine.Map.MapDimensions.Y;
            // Check bounds.
            if (mapPosition.X < 0 || mapPosition.X >= width || mapPosition.Y < 0 || mapPosition.Y >= height)
            {
                return 0;
            }

            // Return the value of this tile map.
            return surroundingTiles[mapPosition.Y * (TileEngine.Map.MapDimensions.X) + mapPosition.X];
        }
        /// <summary>
        /// Overload taking coordinates, with the same out-of-bounds rule.
        /// </summary>
        public static Blocking GetTileValue(int x, int y)
        {
            return GetTileValue(new Point(x, y));
        }

        /// <summary>
        /// True for a blocked tile whose blocked neighbours are exactly one horizontal and one
        /// vertical side, the outer bend of a wall. OR-ing Diagonal in first makes the test ignore
        /// that bit, so a tile keeps its answer after being marked Diagonal. Example: flags Left |
        /// Down = 9 become 25 and match the third case; Left | Up | Down = 13 becomes 29 and
        /// matches none, so it returns false.
        /// </summary>
        static bool isEdge(Point mapPosition)
        {

            switch (GetTileValue(mapPosition) | Blocking.Diagonal)
            {
                case Blocking.Left | Blocking.Up | Blocking.Diagonal:
                case Blocking.Right | Blocking.Up | Blocking.Diagonal:
                case Blocking.Left | Blocking.Down | Blocking.Diagonal:
                case Blocking.Right | Blocking.Down | Blocking.Diagonal:
                    return TileEngine.Map.IsBlocked(mapPosition);
                default:
                    return false;
            }
        }


        /// <summary>
        /// Same test as the Point overload, on coordinates.
        /// </summary>
        static bool isEdge(int x, int y)
        {
            switch (GetTileValue(x, y) | Blocking.Diagonal)
            {
                case Blocking.Left | Blocking.Up | Blocking.Diagonal:
                case Blocking.Right | Blocking.Up | Blocking.Diagonal:
                case Blocking.Left | Blocking.Down | Blocking.Diagonal:
                case Blocking.Right | Blocking.Down | Blocking.Diagonal:
                    return TileEngine.Map.IsBlocked(x, y);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirror of isEdge for floor tiles: true when the tile is not blocked and exactly one
        /// horizontal and one vertical neighbour are blocked, the inner bend of a room.
        /// </summary>
        static bool isCorner(Point mapPosition)
        {
            switch (GetTileValue(mapPosition) | Blocking.Diagonal)
            {
                case Blocking.Left | Blocking.Up | Blocking.Diagonal:
                case Blocking.Right | Blocking.Up | Blocking.Diagonal:
                case Blocking.Left | Blocking.Down | Blocking.Diagonal:
                case Blocking.Right | Blocking.Down | Blocking.Diagonal:
                    return !TileEngine.Map.IsBlocked(mapPosition);
                default:
                    return false;
            }
        }


        /// <summary>
        /// Same test as the Point overload, on coordinates.
        /// </summary>
        static bool isCorner(int x, int y)
        {
            switch (GetTileValue(x, y) | Blocking.Diagonal)
            {
                case Blocking.Left | Blocking.Up | Blocking.Diagonal:
                case Blocking.Right | Blocking.Up | Blocking.Diagonal:
                case Blocking.Left | Blocking.Down | Blocking.Diagonal:
                case Blocking.Right | Blocking.Down | Blocking.Diagonal:
                    return !TileEngine.Map.IsBlocked(x, y);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills surroundingTiles in three full passes, each needing the previous one complete:
        /// neighbour flags first, then Diagonal on wall bends that line up diagonally with another
        /// bend, then Diagonal on floor bends touching such a wall. Each loop walks the flat index,
        /// wrapping x to 0 and advancing y at the end of a row.
        /// </summary>
        static void calculateSurroundingTiles(AphelionData.Map map)
        {
            // One entry per collision cell; every entry starts at 0, no flags.
            surroundingTiles = new Blocking[map.CollisionLayer.Length];
            int mapWidth = map.MapDimensions.X;
            int x = 0;
            int y = 0;
            while (y * (mapWidth) + x < surroundingTiles.Length)
            {
                // At border tiles these probes pass coordinates such as -1 or mapWidth to
                // map.IsBlocked.
                if (map.IsBlocked(x, y - 1))
                {
                    surroundingTiles[y * (mapWidth) + x] |= Blocking.Up;
                }
                if (map.IsBlocked(x, y + 1))
                {
                    surroundingTiles[y * (mapWidth) + x] |= Blocking.Down;
                }
                if (map.IsBlocked(x - 1, y))
                {
                    surroundingTiles[y * (mapWidth) + x] |= Blocking.Left;
                }
                if (map.IsBlocked(x + 1, y))
                {
                    surroundingTiles[y * (mapWidth) + x] |= Blocking.Right;
                }

                x++;
                if (x == mapWidth)
                {
                    x = 0;
                    y++;
                }
            }
            // Second pass: a wall bend gets Diagonal when a diagonal neighbour is also a wall bend
            // open to the same vertical side, which is how a stair-step wall is found. The bits
            // this pass sets do not change isEdge answers, so the order of tiles does not matter.
            x = 0;
            y = 0;
            while (y * (mapWidth) + x < surroundingTiles.Length)
            {
                if (isEdge(x, y))
                {
                    // Example: flags Right | Down = 10 give Down, so a diagonal neighbour
                    // qualifies only if its flags also include Down; a tile without Down is
                    // checked against Up.
                    Blocking edgeOfBlockedTile = ((GetTileValue(x, y) & Blocking.Down) == 0 ? Blocking.Up : Blocking.Down);

                    // Point.Zero stands for no match; when several diagonals qualify the last one
                    // checked is kept, and any one is enough for the flag.
                    Point diagonalBlockingTile = Point.Zero;
                    if (isEdge(x - 1, y - 1) && (GetTileValue(x - 1, y - 1) & edgeOfBlockedTile) != 0)
                    {
                        diagonalBlockingTile = new Point(x - 1, y - 1);
                    }
                    if (isEdge(x + 1, y - 1) && (GetTileValue(x + 1, y - 1) & edgeOfBlockedTile) != 0)
                    {
                        diagonalBlockingTile = new Point(x + 1, y - 1);
                    }
                    if (isEdge(x - 1, y + 1) && (GetTileValue(x - 1, y + 1) & edgeOfBlockedTile) != 0)
                    {
                        diagonalBlockingTile = new Point(x - 1, y + 1);
                    }
                    if (isEdge(x + 1, y + 1) && (GetTileValue(x + 1, y + 1) & edgeOfBlockedTile) != 0)
                    {
                        diagonalBlockingTile = new Point(x + 1, y + 1);
                    }
                    if (diagonalBlockingTile != Point.Zero && (GetTileValue(diagonalBlockingTile) & edgeOfBlockedTile) != 0)
                    {
                        surroundingTiles[y * (mapWidth) + x] |= Blocking.Diagonal;
                    }
                }

                x++;
                if (x == mapWidth)
                {
                    x = 0;
                    y++;
                }
            }
            // Third pass: a floor bend takes Diagonal when the blocked neighbour on one of its
            // flagged sides was marked Diagonal above. CreateMinimapTexture matches floor corners
            // only without that bit, so such a tile is drawn as plain floor beside the triangle
            // rather than with a wall pixel.
            x = 0;
            y = 0;
            while (y * (mapWidth) + x < surroundingTiles.Length)
            {
                if (isCorner(x, y))
                {
                    Blocking cornerOfNonBlockedTile = GetTileValue(x, y);
                    if (((cornerOfNonBlockedTile & Blocking.Up) != 0 && (GetTileValue(x, y - 1) & Blocking.Diagonal) != 0) ||
                        ((cornerOfNonBlockedTile & Blocking.Down) != 0 && (GetTileValue(x, y + 1) & Blocking.Diagonal) != 0) ||
                        ((cornerOfNonBlockedTile & Blocking.Left) != 0 && (GetTileValue(x - 1, y) & Blocking.Diagonal) != 0) ||
                        ((cornerOfNonBlockedTile & Blocking.Right) != 0 && (GetTileValue(x + 1, y) & Blocking.Diagonal) != 0))
                    {
                        surroundingTiles[y * (mapWidth) + x] |= Blocking.Diagonal;
                    }
                }

                x++;
                if (x == mapWidth)
                {
                    x = 0;
                    y++;
                }
            }
        }
        /// <summary>
        /// Adjust the MiniMap range to fit exactly the Map, if it exceeds it's dimensions.
        /// </summary>
        public static void AdjustRange()
        {
            // The width to height ratio is kept while clamping. Example: range 40 by 30 on a 20 by
            // 50 map gives ratio 1.33, so X becomes 20 and Y round(20 / 1.33) = 15, and the Y
            // check then leaves it. Since Y is checked after X, a range still too tall is clamped
            // on Y with X rescaled.
            float widthHeightRatio = (float)miniMapRange.X / (float)miniMapRange.Y;
            if (miniMapRange.X > TileEngine.Map.MapDimensions.X)
            {
                miniMapRange.X = TileEngine.Map.MapDimensions.X;
                miniMapRange.Y = (int)Math.Round(TileEngine.Map.MapDimensions.X / widthHeightRatio);
            }
            if (miniMapRange.Y > TileEngine.Map.MapDimensions.Y)
            {
                miniMapRange.Y = TileEngine.Map.MapDimensions.Y;
                miniMapRange.X = (int)Math.Round((float)TileEngine.Map.MapDimensions.Y * widthHeightRatio);
            }
        }

        /// <summary>
        /// Creates the tile sprites on the graphics device and fills them pixel by pixel. Colour
        /// arrays are row-major, so index i is row i / 5 and column i % 5 of a tile. Calling it
        /// again replaces the fields with new textures.
        /// </summary>
        static public void SetUpTextures()
        {

            ScreenManager screenManager = Session.ScreenManager;
            miniMapBlocked = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            miniMapNotBlocked = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            // The marker is twice the tile size, 10 by 10 pixels, so its colour array holds four
            // tiles' worth.
            miniMapPlayerPosition = new Texture2D(screenManager.GraphicsDevice, 2 * miniMapTileSize, 2 * miniMapTileSize);
            miniMapDoor = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);

            upperLeftEdge = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            upperRightEdge = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            lowerLeftEdge = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            lowerRightEdge = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);

            lowerRightCorner = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            lowerLeftCorner = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            upperRightCorner = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            upperLeftCorner = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);

            upperLeftTriangle = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            upperRightTriangle = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            lowerLeftTriangle = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);
            lowerRightTriangle = new Texture2D(screenManager.GraphicsDevice, miniMapTileSize, miniMapTileSize);

            int tileLength = miniMapTileSize * miniMapTileSize;
            Color[] miniMapBlockedColors = new Color[tileLength];
            Color[] miniMapNotBlockedColors = new Color[tileLength];
            Color[] miniMapPlayerPositionColors = new Color[tileLength * 4];
            Color[] miniMapDoorColors = new Color[tileLength];

            Color[] upperLeftEdgeColors = new Color[tileLength];
            Color[] upperRightEdgeColors = new Color[tileLength];
            Color[] lowerLeftEdgeColors = new Color[tileLength];
            Color[] lowerRightEdgeColors = new Color[tileLength];

            Color[] lowerRightCornerColors = new Color[tileLength];
            Color[] lowerLeftCornerColors = new Color[tileLength];
            Color[] upperRightCornerColors = new Color[tileLength];
            Color[] upperLeftCornerColors = new Color[tileLength];

            Color[] upperLeftTriangleColors = new Color[tileLength];
            Color[] upperRightTriangleColors = new Color[tileLength];
            Color[] lowerLeftTriangleColors = new Color[tileLength];
            Color[] lowerRightTriangleColors = new Color[tileLength];
            
            int tileIndex = 0;

            // Initialize all textures with Blocked and Not Blocked colors.
            for (tileIndex = 0; tileIndex < tileLength; tileIndex++)
            {
                // Fill the colors.
                miniMapBlockedColors[tileIndex] = miniMapBlockedColor;
                miniMapNotBlockedColors[tileIndex] = miniMapNotBlockedColor;
                miniMapDoorColors[tileIndex] = miniMapDoorColor;

                // Edge sprites: wall colour everywhere but one floor pixel; index 24 is
                // bottom-right, 20 bottom-left, 4 top-right and 0 top-left of a 5-wide tile.
                upperLeftEdgeColors[tileIndex] = (tileIndex != (tileLength - 1) ? miniMapBlockedColor : miniMapNotBlockedColor);
                upperRightEdgeColors[tileIndex] = (tileIndex != (tileLength - 5) ? miniMapBlockedColor : miniMapNotBlockedColor);
                lowerLeftEdgeColors[tileIndex] = (tileIndex != 4 ? miniMapBlockedColor : miniMapNotBlockedColor);
                lowerRightEdgeColors[tileIndex] = (tileIndex != 0 ? miniMapBlockedColor : miniMapNotBlockedColor);

                // Corner sprites are the inverse: floor everywhere but one wall pixel at the same
                // four indices.
                lowerRightCornerColors[tileIndex] = (tileIndex == (tileLength - 1) ? miniMapBlockedColor : miniMapNotBlockedColor);
                lowerLeftCornerColors[tileIndex] = (tileIndex == (tileLength - 5) ? miniMapBlockedColor : miniMapNotBlockedColor);
                upperRightCornerColors[tileIndex] = (tileIndex == 4 ? miniMapBlockedColor : miniMapNotBlockedColor);
                upperLeftCornerColors[tileIndex] = (tileIndex == 0 ? miniMapBlockedColor : miniMapNotBlockedColor);


                // Triangles by row r and column c: upper left takes r + c < 5 (15 pixels,
                // anti-diagonal included), upper right c > r, lower left c < r, lower right r + c
                // >= 5 (10 pixels each). Example: pixel 7 is r 1, c 2, wall in both upper
                // triangles and floor in both lower ones.
                upperLeftTriangleColors[tileIndex] = (tileIndex / miniMapTileSize + tileIndex % miniMapTileSize < miniMapTileSize ? miniMapBlockedColor : miniMapNotBlockedColor);
                upperRightTriangleColors[tileIndex] = (tileIndex / miniMapTileSize - tileIndex % miniMapTileSize < 0 ? miniMapBlockedColor : miniMapNotBlockedColor);
                // Negating tileIndex before dividing still gives minus the row, because C# integer
                // division truncates toward zero, so this tests c < r.
                lowerLeftTriangleColors[tileIndex] = (-tileIndex / miniMapTileSize + tileIndex % miniMapTileSize < 0 ? miniMapBlockedColor : miniMapNotBlockedColor);
                lowerRightTriangleColors[tileIndex] = (miniMapTileSize - tileIndex / miniMapTileSize - tileIndex % miniMapTileSize <= 0 ? miniMapBlockedColor : miniMapNotBlockedColor);
            }
            // Builds the 10 by 10 marker from four edge sprites: rows 0 to 4 take lowerRightEdge
            // in the left half and lowerLeftEdge in the right, rows 5 to 9 take upperRightEdge and
            // upperLeftEdge. Each counter walks its 25-pixel source in order, since each quadrant
            // reads 5 pixels per row over 5 rows.
            int miniMapPlayerPositionColorsIndexBlocked1 = 0;
            int miniMapPlayerPositionColorsIndexNotBlocked1 = 0;
            int miniMapPlayerPositionColorsIndexBlocked2 = 0;
            int miniMapPlayerPositionColorsIndexNotBlocked2 = 0;
            for (int i = 0; i < tileLength * 4; i++)
            {
                if (i < (tileLength * 2))
                {
                    if (i % (miniMapTileSize * 2) < miniMapTileSize)
                    {
                        miniMapPlayerPositionColors[i] = lowerRightEdgeColors[miniMapPlayerPositionColorsIndexNotBlocked2++];
                    }
                    else
                    {
                        miniMapPlayerPositionColors[i] = lowerLeftEdgeColors[miniMapPlayerPositionColorsIndexNotBlocked1++];
                    }
                }
                else
                {
                    if (i % (miniMapTileSize * 2) < miniMapTileSize)
                    {
                        miniMapPlayerPositionColors[i] = upperRightEdgeColors[miniMapPlayerPositionColorsIndexBlocked2++];
                    }
                    else
                    {
                        miniMapPlayerPositionColors[i] = upperLeftEdgeColors[miniMapPlayerPositionColorsIndexBlocked1++];
                    }
                }
                // The only floor pixels are one at each outer corner of the 10 by 10 square; they
                // turn transparent and all others take the marker colour, giving a square with
                // clipped corners.
                if (miniMapPlayerPositionColors[i].Equals(miniMapNotBlockedColor))
                {
                    miniMapPlayerPositionColors[i] = Color.Transparent;
                }
                // These are the color of the player's position on the mini map, change it here, if you don't like it.
                else
                {
                    miniMapPlayerPositionColors[i] = miniMapPlayerPositionColor;
                }
                
            }

            // Fill the textures with the new Color data.
            miniMapBlocked.SetData(miniMapBlockedColors);
            miniMapNotBlocked.SetData(miniMapNotBlockedColors);
            miniMapPlayerPosition.SetData(miniMapPlayerPositionColors);
            miniMapDoor.SetData(miniMapDoorColors);

            upperLeftEdge.SetData(upperLeftEdgeColors);
            upperRightEdge.SetData(upperRightEdgeColors);
            lowerLeftEdge.SetData(lowerLeftEdgeColors);
            lowerRightEdge.SetData(lowerRightEdgeColors);

            lowerRightCorner.SetData(lowerRightCornerColors);
            lowerLeftCorner.SetData(lowerLeftCornerColors);
            upperRightCorner.SetData(upperRightCornerColors);
            upperLeftCorner.SetData(upperLeftCornerColors);

            upperLeftTriangle.SetData(upperLeftTriangleColors);
            upperRightTriangle.SetData(upperRightTriangleColors);
            lowerLeftTriangle.SetData(lowerLeftTriangleColors);
            lowerRightTriangle.SetData(lowerRightTriangleColors);
        }

        /// <summary>
        /// Order matters. The neighbour flags must exist before baking, the sprites must exist
        /// before CreateMinimapTexture draws them, and they can only be released after baking.
        /// Needs TileEngine.Map and the graphics device to be ready. The baking draws, which
        /// MonoGame allows on the game thread only, so the next Render does it.
        /// </summary>
        public static void Initialize()
        {

            // First calculate the tile map values for neighbouring tiles.
            calculateSurroundingTiles(TileEngine.Map);

            // Calculate the sreen size.
            ScreenManager screenManager = Session.ScreenManager;
            // Both sides come from the viewport width, so the size is square; a 1280-wide viewport
            // gives about 243.8 pixels.
            Viewport viewport = screenManager.GraphicsDevice.Viewport;
            miniMapScreenSize = new Vector2((float)viewport.Width / 5.25f, (float)screenManager.GraphicsDevice.Viewport.Width / 5.25f);

            SetUpTextures();

            isBaked = false;
            isActive = true;
        }

        /// <summary>
        /// Disposes the sprites once they are baked into miniMapTexture. miniMapBlocked is left
        /// alive because Render keeps drawing the player marker with it; baking again needs
        /// SetUpTextures first, which Initialize calls.
        /// </summary>
        private static void ReleaseTextures()
        {

            miniMapNotBlocked.Dispose();
            miniMapPlayerPosition.Dispose();
            miniMapDoor.Dispose();

            upperLeftEdge.Dispose();
            upperRightEdge.Dispose();
            lowerLeftEdge.Dispose();
            lowerRightEdge.Dispose();

            lowerRightCorner.Dispose();
            lowerLeftCorner.Dispose();
            upperRightCorner.Dispose();
            upperLeftCorner.Dispose();

            upperLeftTriangle.Dispose();
            upperRightTriangle.Dispose();
            lowerLeftTriangle.Dispose();
            lowerRightTriangle.Dispose();
        }

        /// <summary>
        /// Bakes the whole map into one render target, one 5 by 5 sprite per tile, then rebuilds
        /// the effect and stencil states Render uses for masking. Example: a 100 by 80 map gives a
        /// 500 by 400 texture, and tile (3, 2) lands at pixel (15, 10). Runs under
        /// ScreenManager.GraphicsDeviceLock so other code holding that lock does not use the device
        /// while the render target is switched.
        /// </summary>
        private static void CreateMinimapTexture()
        {
            RenderTarget2D minimapRenderTarget;

            lock (ScreenManager.GraphicsDeviceLock)
            {


                minimapRenderTarget = new RenderTarget2D(Session.ScreenManager.GraphicsDevice,
                                                TileEngine.Map.MapDimensions.X * miniMapTileSize, TileEngine.Map.MapDimensions.Y * miniMapTileSize);
                Session.ScreenManager.GraphicsDevice.SetRenderTarget(minimapRenderTarget);
                SpriteBatch spriteBatch = new SpriteBatch(Session.ScreenManager.GraphicsDevice);
                spriteBatch.Begin();

                Point mapDimensions = TileEngine.Map.MapDimensions;
                Point mapPosition = Point.Zero;
                Vector2 colorPosition = new Vector2(0, 0);

                #region Write Tiles to Minimap Texture
                for (mapPosition.Y = 0; mapPosition.Y < mapDimensions.Y; mapPosition.Y++)
                {
                    for (mapPosition.X = 0; mapPosition.X < mapDimensions.X; mapPosition.X++)
                    {
                        colorPosition.X = miniMapTileSize * mapPosition.X;
                        colorPosition.Y = miniMapTileSize * mapPosition.Y;
                        // Check if we are blocked

                        if (TileEngine.Map.IsBlocked(mapPosition))
                        {

                            // Wall tiles: an exact flag set picks the sprite, so a bend with
                            // Diagonal is drawn as a triangle, one without as an edge, and every
                            // other value, such as a straight wall or a dead end, as a full wall
                            // tile.
                            switch (GetTileValue(mapPosition))
                            {
                                case MiniMap.Blocking.Left | MiniMap.Blocking.Up | MiniMap.Blocking.Diagonal:
                                    {
                                        spriteBatch.Draw(upperLeftTriangle, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Left | MiniMap.Blocking.Up:
                                    {
                                        spriteBatch.Draw(upperLeftEdge, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Right | MiniMap.Blocking.Up | MiniMap.Blocking.Diagonal:
                                    {
                                        spriteBatch.Draw(upperRightTriangle, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Right | MiniMap.Blocking.Up:
                                    {
                                        spriteBatch.Draw(upperRightEdge, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Left | MiniMap.Blocking.Down | MiniMap.Blocking.Diagonal:
                                    {
                                        spriteBatch.Draw(lowerLeftTriangle, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Left | MiniMap.Blocking.Down:
                                    {
                                        spriteBatch.Draw(lowerLeftEdge, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Right | MiniMap.Blocking.Down | MiniMap.Blocking.Diagonal:
                                    {
                                        spriteBatch.Draw(lowerRightTriangle, colorPosition, Color.White); break;
                                    }
                                case MiniMap.Blocking.Right | MiniMap.Blocking.Down:
                                    {
                                        spriteBatch.Draw(lowerRightEdge, colorPosition, Color.White); break;
                                    }
                                default:
                                    {
                                        spriteBatch.Draw(miniMapBlocked, colorPosition, Color.White);
                                        break;
                                    }
                            }
                        }

                        else
                        {
                            // Floor tiles: only an exact bend without Diagonal gets a corner
                            // sprite; a bend marked in the third pass, and every other value,
                            // falls to plain floor.
                            switch (GetTileValue(mapPosition))
                            {
                                case MiniMap.Blocking.Left | MiniMap.Blocking.Up:
                                    {
                                        spriteBatch.Draw(upperLeftCorner, colorPosition, Color.White);
                                        break;
                                    }
                                case MiniMap.Blocking.Right | MiniMap.Blocking.Up:
                                    {
                                        spriteBatch.Draw(upperRightCorner, colorPosition, Color.White);
                                        break;
                                    }
                                case MiniMap.Blocking.Left | MiniMap.Blocking.Down:
                                    {
                                        spriteBatch.Draw(lowerLeftCorner, colorPosition, Color.White);
                                        break;
                                    }
                                case MiniMap.Blocking.Right | MiniMap.Blocking.Down:
                                    {
                                        spriteBatch.Draw(lowerRightCorner, colorPosition, Color.White);
                                        break;
                                    }
                                default:
                                    {
                                        spriteBatch.Draw(miniMapNotBlocked, colorPosition, Color.White);
                                        break;
                                    }
                            }
                        }

                    }
                }
                #endregion

                spriteBatch.End();
                Session.ScreenManager.SpriteBatch.GraphicsDevice.SetRenderTarget(null);
                
                // The previous map's texture is disposed only after the new one is complete.
                if (miniMapTexture != null) { miniMapTexture.Dispose(); }

                // RenderTarget2D derives from Texture2D, so the target itself becomes the baked
                // texture with no copy.
                miniMapTexture = minimapRenderTarget;

                // Setup, releasing the previous map's effect and states
                if (alphaTestEffect != null) { alphaTestEffect.Dispose(); stencilAlways.Dispose(); stencilKeepIfZero.Dispose(); }
                alphaTestEffect = new AlphaTestEffect(spriteBatch.GraphicsDevice);

                // Every drawn pixel replaces the stencil value with 1; depth is off because only
                // the stencil matters.
                stencilAlways = new DepthStencilState();
                stencilAlways.StencilEnable = true;
                stencilAlways.StencilFunction = CompareFunction.Always;
                stencilAlways.StencilPass = StencilOperation.Replace;
                stencilAlways.ReferenceStencil = 1;
                stencilAlways.DepthBufferEnable = false;

                // A pixel passes only where the stencil is still 0, and the stencil is left
                // unchanged.
                stencilKeepIfZero = new DepthStencilState();
                stencilKeepIfZero.StencilEnable = true;
                stencilKeepIfZero.StencilFunction = CompareFunction.Equal;
                stencilKeepIfZero.StencilPass = StencilOperation.Keep;
                stencilKeepIfZero.ReferenceStencil = 0;
                stencilKeepIfZero.DepthBufferEnable = false;

                spriteBatch.Dispose();
                Session.ScreenManager.GraphicsDevice.SetRenderTarget(null);
            }
        }

        /// <summary>
        /// Loads the mask and frame by localized asset names; it must run before the first Render
        /// or Draw, which use both textures without a null check.
        /// </summary>
        public static void LoadContent(ContentManager contentManager)
        {
            stencilMaskTexture = contentManager.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName("Textures\\World\\RadarMask", contentManager));
            frameTexture = contentManager.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName("Textures\\World\\Radar", contentManager));
        }

        /// <summary>
        /// Shows the window Render last produced, stretched to destinationRectangle, then the frame
        /// on top, both tinted with alpha 0.7. Render must have run earlier, since
        /// miniMapRenderTarget is only created there.
        /// </summary>
        public static void Draw(Rectangle destinationRectangle)
        {

            if (!isActive || !Visible)
            {
                return;
            }
            SpriteBatch sb = Session.ScreenManager.SpriteBatch;
            sb.Begin();
            sb.Draw(miniMapRenderTarget, destinationRectangle, new Color(1f, 1f, 1f, 0.7f));
            sb.Draw(frameTexture, destinationRectangle, new Color(1f, 1f, 1f, 0.7f));
            sb.End();
        }

        /// <summary>
        /// Bakes the map on the first call after Initialize; then each call copies a square window,
        /// centred on the party leader where the map allows, into miniMapRenderTarget, clipped by
        /// the stencil mask. Draw then puts the result on screen.
        /// </summary>
        public static void Render()
        {
            // Nothing to render.
            if (!isActive || !visible)
            {
                return;
            }
            if (!isBaked)
            {
                // Baking must come before ReleaseTextures, which disposes the sprites it draws.
                CreateMinimapTexture();
                ReleaseTextures();
                isBaked = true;
            }
            // Buffer.
            SpriteBatch spriteBatch = Session.ScreenManager.SpriteBatch;
            // Calculate source Rectangle's size (400x400 or the size of the minimap texture).
            sourceSize = 400;
            // The reset to 0 covers a leader near the left or top border, where neither branch
            // below applies. Example with a 1000-pixel-wide texture and a 400 window: tile 100 is
            // pixel 500, giving X 300; tile 190 is pixel 950 and 950 + 200 passes the width, so X
            // is 600; tile 30 is pixel 150, fails both tests, and X stays 0.
            miniMapArea = Vector2.Zero;

            // Example: a 60 by 50 map bakes to 300 by 250 pixels, so the window shrinks to 250 and
            // stays square.
            if (miniMapTexture.Width < sourceSize || miniMapTexture.Height < sourceSize)
            {
                sourceSize = (int)Math.Min((float)miniMapTexture.Width, (float)miniMapTexture.Height);
            }
            // Calculate X and Y positions for source Rectangle.
            // Horizontal center is possible with size display width.
            if (TileEngine.PartyLeaderPosition.TilePosition.X * miniMapTileSize >= sourceSize / 2 &&
                TileEngine.PartyLeaderPosition.TilePosition.X * miniMapTileSize + sourceSize / 2 <= miniMapTexture.Width)
            {
                miniMapArea.X = TileEngine.PartyLeaderPosition.TilePosition.X * miniMapTileSize - sourceSize / 2;
            }
            // Horizontal cannot be centered, but try to be as close to the center as possible.
            else if (TileEngine.PartyLeaderPosition.TilePosition.X * miniMapTileSize + sourceSize / 2 >= miniMapTexture.Width)
            {
                // Clamps the window to the right border of the baked map.
                miniMapArea.X = miniMapTexture.Width - sourceSize;
            }

            // Vertical center is possible with current screen height.
            if (TileEngine.PartyLeaderPosition.TilePosition.Y * miniMapTileSize >= sourceSize / 2 &&
                TileEngine.PartyLeaderPosition.TilePosition.Y * miniMapTileSize + sourceSize / 2 <= miniMapTexture.Height)
            {
                // Same rule on the vertical axis, against the texture height.
                miniMapArea.Y = TileEngine.PartyLeaderPosition.TilePosition.Y * miniMapTileSize - sourceSize / 2;
            }
            // Current screen height means we cannot center view, but still try to be as close to the center as possible.
            else if (TileEngine.PartyLeaderPosition.TilePosition.Y * miniMapTileSize + sourceSize / 2 >= miniMapTexture.Height)
            {
                miniMapArea.Y = miniMapTexture.Height - sourceSize;
            }


            // The marker's position is relative to the window, shifted 2 pixels up from the tile's
            // pixel position.
            PlayerPosition = new Rectangle((int)(TileEngine.PartyLeaderPosition.TilePosition.X * miniMapTileSize - miniMapArea.X), (int)(TileEngine.PartyLeaderPosition.TilePosition.Y * miniMapTileSize - miniMapArea.Y - 2), miniMapTileSize, miniMapTileSize);

            // Created again when sourceSize changes (another map). It needs a stencil buffer for
            // the mask passes.
            if (miniMapRenderTarget == null || miniMapRenderTarget.Width != sourceSize)
            {
                // Depth24Stencil8 gives the target the stencil buffer both passes below need; its
                // contents need not survive between frames because each Render clears it first.
                miniMapRenderTarget = new RenderTarget2D(spriteBatch.GraphicsDevice,
                                sourceSize, sourceSize, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
            }
            // Render minimap to render target.
            Matrix projection = Matrix.CreateOrthographicOffCenter(0, sourceSize, sourceSize, 0, 0, 1);

            // AlphaTestEffect replaces SpriteBatch's own shader, so it needs this projection
            // matching the sourceSize target to map sprite pixels one to one. Alpha Equal 0 keeps
            // only the mask's fully transparent pixels, and only those write stencil 1.
            alphaTestEffect.VertexColorEnabled = true;
            alphaTestEffect.DiffuseColor = Color.White.ToVector3();
            alphaTestEffect.AlphaFunction = CompareFunction.Equal;
            alphaTestEffect.ReferenceAlpha = 0;
            alphaTestEffect.World = Matrix.Identity;
            alphaTestEffect.View = Matrix.Identity;
            alphaTestEffect.Projection = projection;

            spriteBatch.GraphicsDevice.SetRenderTarget(miniMapRenderTarget);

            // Clears colour to transparent and stencil to 0, so before the mask pass every pixel
            // would let the map through.
            spriteBatch.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil, new Color(0, 0, 0, 0), 0f, 0);

            // Minimap circle mask.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, stencilAlways, null, alphaTestEffect);
            // Mask pass, stretched over the whole target.
            spriteBatch.Draw(stencilMaskTexture, new Rectangle(0, 0, sourceSize, sourceSize), Color.White);
            
            spriteBatch.End();

            // Minimap texture.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, stencilKeepIfZero, null, null);
            // Map pass: copies the window from miniMapTexture one to one, visible only where the
            // stencil is still 0; BlendState.Opaque writes colours without blending.
            spriteBatch.Draw(miniMapTexture, new Rectangle(0, 0, sourceSize, sourceSize), new Rectangle((int)miniMapArea.X, (int)miniMapArea.Y, sourceSize, sourceSize), Color.White);
            // Draw the player's position with a seperate texture.
            spriteBatch.Draw(miniMapBlocked, PlayerPosition, Color.Red);
            spriteBatch.End();

            // Sets the back buffer as the target again, so later drawing, Draw included, goes to
            // the screen.
            spriteBatch.GraphicsDevice.SetRenderTarget(null);
        }

    }
}
