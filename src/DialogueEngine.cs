/*
 * Runs a scripted dialogue one entry at a time. Initialize arms each entry's timer and switches to
 * the next entry. Update is called every frame: it advances to the following entry once the
 * current one is confirmed or auto-continuing and ready, then steps the camera pan, the camera
 * shake, the scripted character moves, the minimum-time countdown and any fade. Draw renders the
 * textbox for the current entry. Entering an entry in switchToNextEntry applies its inventory
 * changes, carries over speaker text, prepares camera and character state through setUpCamera and
 * setUpCharacters, then starts audio and fades. Per-entry progress is kept on DialogueEntry and
 * MovementEntry objects, while map, camera and party state are shared with TileEngine and Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    public static class DialogueEngine
    {
        /// <summary>
        /// Screen position of the speaker portrait. Draw uses it as an absolute coordinate, so it
        /// does not follow the textbox.
        /// </summary>
        static readonly Vector2 dialogueAvatarPosition = new Vector2(192f, 312f);
        /// <summary>
        /// The textbox top sits this many pixels above the bottom of the viewport.
        /// </summary>
        static readonly int dialogueTextboxVerticalOffset = 216;
        /// <summary>
        /// Offset of the speaker name from the textbox's top-left corner.
        /// </summary>
        static readonly Vector2 dialogueNamePosition = new Vector2(44f, 10f);
        /// <summary>
        /// Offset of the dialogue body text from the textbox's top-left corner. It sits below the
        /// name line.
        /// </summary>
        static readonly Vector2 dialogueTextPosition = new Vector2(44f, 39f);

        /// <summary>
        /// Prepares a dialogue for playback and enters the entry after CurrentEntry. It ignores
        /// switchToNextEntry's result, so a dialogue that ends immediately is only noticed by
        /// Update on a later frame.
        /// </summary>
        public static void Initialize(Dialogue dialogue)
        {
            dialogue.DialogueFont = Fonts.DialogueFont;
            
            foreach (DialogueEntry entry in dialogue.DialogueList)
            {
                // The countdown in Update works on the Current copy. MinTimeActive keeps the
                // configured value, so initializing again restores every timer.
                entry.CurrentMinTimeActive = entry.MinTimeActive;
            }

            // The return value is not checked here. If the entry is blocked by a missing item, it
            // stays current without its camera or characters being set up.
            switchToNextEntry(dialogue);
        }

        /// <summary>
        /// Point.Zero means "not set" for both camera targets, and an absolute target overrides a
        /// relative one. With neither set the pan counts as done at once. Otherwise it is done when
        /// the remaining distance, which Update counts down, reaches zero.
        /// </summary>
        static bool cameraMovementComplete(Dialogue dialogue)
        {
            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;
            bool cameraMovingRelToPos = currentEntry.MoveCameraToRel != Point.Zero && currentEntry.MoveCameraToAbs == Point.Zero;
            bool cameraMovingAbs = currentEntry.MoveCameraToAbs != Point.Zero;
            if (!cameraMovingRelToPos && !cameraMovingAbs)
            {
                return true;
            }

            return currentEntry.RemainingRelMovement == Vector2.Zero;
        }

        /// <summary>
        /// Computes the per-frame camera pan and how far it must travel for the current entry. It
        /// also carries an unfinished shake over from the previous entry. It must run right after
        /// the entry becomes current, because Update reads these values every frame.
        /// </summary>
        static void setUpCamera(Dialogue dialogue)
        {
            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;
            DialogueEntry prevEntry = dialogue.PreviousDialogueEntry;
            // A warp is instant: the map origin shifts by the target tile's distance from the
            // viewport center, so that tile ends up centered. It runs before the pan, so an
            // absolute pan is measured from the warped view.
            if (currentEntry.WarpCameraTo != Point.Zero)
            {
                Vector2 distFromCenter = TileEngine.GetScreenPosition(currentEntry.WarpCameraTo) - TileEngine.ViewportCenter;
                TileEngine.MapOriginPosition -= distFromCenter;
            }

            Vector2 camMovement = Vector2.Zero;

            if (currentEntry.MoveCameraToAbs == Point.Zero && currentEntry.MoveCameraToRel != Point.Zero)
            {
                // A relative target is given in tiles and converted to pixels. For example, (2, 0)
                // on a 32x32 map gives (64, 0).
                camMovement = new Vector2(currentEntry.MoveCameraToRel.X * TileEngine.Map.TileSize.X, currentEntry.MoveCameraToRel.Y * TileEngine.Map.TileSize.Y);
                currentEntry.RemainingRelMovement = camMovement;
                // Only the direction is kept here. The speed is applied below.
                camMovement.Normalize();
            }
            else if (currentEntry.MoveCameraToAbs != Point.Zero)
            {
                // An absolute target pans from the current viewport center to the target tile's
                // screen position.
                camMovement = TileEngine.GetScreenPosition(currentEntry.MoveCameraToAbs) - TileEngine.ViewportCenter;
                camMovement.Normalize();
                currentEntry.RemainingRelMovement = TileEngine.GetScreenPosition(currentEntry.MoveCameraToAbs) - TileEngine.ViewportCenter;
            }

            currentEntry.CameraMovement = camMovement;

            if (currentEntry.CameraSpeed == 0f)
            {
                currentEntry.CameraSpeed = TileEngine.PartyLeaderMovementSpeed;
            }
            if (currentEntry.CameraMovement != Vector2.Zero)
            {
                // The step becomes speed pixels per frame, rounded to whole pixels. The remaining
                // distance is then rebuilt along the rounded step, as step times distance over
                // speed. Example: a relative (1, 1) on 32-pixel tiles is about 45.25 pixels, and
                // at speed 3 the step rounds to (2, 2). Remaining becomes round(2 × 45.25 / 3) =
                // 30 per axis, so the pan stays on the step's diagonal.
                currentEntry.CameraMovement *= currentEntry.CameraSpeed;
                currentEntry.CameraMovement = new Vector2((float)Math.Round(currentEntry.CameraMovement.X), (float)Math.Round(currentEntry.CameraMovement.Y));
                currentEntry.RemainingRelMovement = new Vector2(
                    (float)Math.Round(currentEntry.CameraMovement.X * currentEntry.RemainingRelMovement.Length() / currentEntry.CameraSpeed),
                    (float)Math.Round(currentEntry.CameraMovement.Y * currentEntry.RemainingRelMovement.Length() / currentEntry.CameraSpeed));
            }

            // If this entry defines no shake but the previous one was still shaking, its offset
            // and speed are copied. setUpCameraShaking can then send the camera back by the
            // accumulated offset instead of leaving it displaced.
            if ((currentEntry.ShakeCameraRange == Vector2.Zero || currentEntry.ShakeCameraSpeedRange == Vector2.Zero) && prevEntry != null)
            {
                if (prevEntry.CurrentCameraShakeMovement != Vector2.Zero && prevEntry.CurrentCameraShakeSpeed != 0.0)
                {
                    currentEntry.CurrentCameraShakeMovement = prevEntry.CurrentCameraShakeMovement;
                    currentEntry.RemainingCameraShakeMovement = prevEntry.RemainingCameraShakeMovement;
                    currentEntry.CurrentCameraShakeSpeed = prevEntry.CurrentCameraShakeSpeed;
                }
            }
        }

        /// <summary>
        /// A shake leg is done once its remaining movement is zero. Update then picks the next leg.
        /// </summary>
        static bool cameraShakingComplete(Dialogue dialogue)
        {
            return dialogue.CurrentDialogueEntry.RemainingCameraShakeMovement == Vector2.Zero;
        }

        /// <summary>
        /// Picks the next shake leg. With a range set, it chooses a new random offset per axis and
        /// the movement needed to reach it. Without a range, it schedules one leg back to the
        /// unshaken position and clears the offset, so later calls do nothing.
        /// </summary>
        static void setUpCameraShaking(Dialogue dialogue)
        {
            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;
            if (currentEntry.ShakeCameraRange == Vector2.Zero || currentEntry.ShakeCameraSpeedRange == Vector2.Zero)
            {
                if (currentEntry.CurrentCameraShakeMovement != Vector2.Zero)
                {
                    // Reverses the accumulated offset, so the camera ends where it was before the
                    // shake began.
                    currentEntry.RemainingCameraShakeMovement = -currentEntry.CurrentCameraShakeMovement;
                    currentEntry.CurrentCameraShakeMovement = Vector2.Zero;
                }
                return;
            }

            // Each axis takes a random sign from the parity of Next() and a magnitude drawn
            // uniformly between ShakeCameraRange.X and .Y. The current offset is subtracted, so
            // the leg travels from the old offset to the new one. Example: range (4, 8) with
            // current X of 5, and a pick of -6, gives a remaining X of -11.
            currentEntry.RemainingCameraShakeMovement = new Vector2(
                (float)(Math.Pow(-1.0, Session.Random.Next()) * (currentEntry.ShakeCameraRange.X + Session.Random.NextDouble() * (currentEntry.ShakeCameraRange.Y - currentEntry.ShakeCameraRange.X))) - currentEntry.CurrentCameraShakeMovement.X,
                (float)(Math.Pow(-1.0, Session.Random.Next()) * (currentEntry.ShakeCameraRange.X + Session.Random.NextDouble() * (currentEntry.ShakeCameraRange.Y - currentEntry.ShakeCameraRange.X))) - currentEntry.CurrentCameraShakeMovement.Y);
            // After this line the current offset equals the newly chosen target offset.
            currentEntry.CurrentCameraShakeMovement += currentEntry.RemainingCameraShakeMovement;
            // Each leg gets its own speed, drawn uniformly from ShakeCameraSpeedRange.
            currentEntry.CurrentCameraShakeSpeed = (float)(currentEntry.ShakeCameraSpeedRange.X + Session.Random.NextDouble() * (currentEntry.ShakeCameraSpeedRange.Y - currentEntry.ShakeCameraSpeedRange.X));
        }

        /// <summary>
        /// Applies every movement entry of the new dialogue entry. It makes party changes first,
        /// then finds or creates the character's map position. Characters not on the map get their
        /// spawn or removal recorded in session save data. Characters on the map get their spawn
        /// tile, sprites, animation, target tile, speed and facing set up for moveCharacter.
        /// </summary>
        static void setUpCharacters(Dialogue dialogue)
        {
            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;

            foreach (MovementEntry movementEntry in currentEntry.MovementEntries)
            {
                if (movementEntry.AddToParty)
                {
                    if (movementEntry.Player == null)
                    {
                        // The loaded player is cached on the movement entry and only a clone joins
                        // the party. The loaded instance is never handed to the party itself.
                        movementEntry.Player = Session.SessionContent.Load<Player>(Path.Combine("Characters\\Player\\", movementEntry.CharacterName));
                        movementEntry.Player.AssetName = Path.Combine("Characters\\Player\\", movementEntry.CharacterName);
                        movementEntry.Player.LoadContent(Session.SessionContent);
                        movementEntry.Player.LoadMapContent(Session.SessionContent);
                    }

                    // Any combat preload thread running for the session is stopped before the
                    // party changes, because the preloaded combat content would otherwise reflect
                    // the old party; combat loads the content of the party it meets.
                    lock (Session.PreloaderLock)
                    {
                        Thread preloadThread = null;
                        if (Session.Preloader.ContainsKey(Session.CombatContent))
                        {
                            preloadThread = Session.Preloader[Session.CombatContent];
                        }
                        if (preloadThread != null)
                        {
                            Session.StopPreloader(preloadThread);
                        }
                    }

                    Session.Party.JoinParty(movementEntry.Player.Clone() as Player);
                }
                // A removed character is searched in the active list first and only then in the
                // inactive list. At most one of them loses the player.
                if (movementEntry.RemoveFromParty)
                {
                    Player player = Session.Party.ActivePlayers.Find(delegate(Player p) { return p.Name == movementEntry.CharacterName; });
                    if (player != null)
                    {
                        Session.Party.ActivePlayers.Remove(player);
                    }
                    if (player == null)
                    {
                        player = Session.Party.InactivePlayers.Find(delegate(Player p) { return p.Name == movementEntry.CharacterName; });
                        if (player != null)
                        {
                            // Stops the combat preloader before the inactive list changes, the
                            // same way as for joining.
                            lock (Session.PreloaderLock)
                            {
                                Thread preloadThread = null;
                                if (Session.Preloader.ContainsKey(Session.CombatContent))
                                {
                                    preloadThread = Session.Preloader[Session.CombatContent];
                                }
                                if (preloadThread != null)
                                {
                                    Session.StopPreloader(preloadThread);
                                }
                            }

                            Session.Party.InactivePlayers.Remove(player);
                        }
                    }
                    // A removed player is kept in PlayersNotInParty, but its combat and map
                    // content are unloaded and the references cleared.
                    if (player != null)
                    {
                        Session.Party.PlayersNotInParty.Add(player);
                        player.CombatContent.Unload();
                        if (player.Content != null)
                            player.Content.Unload();
                        player.CombatContent = null;
                        player.Content = null;
                    }
                    // Empty active slots are refilled from the front of the inactive list in
                    // order. For example, if the maximum were 3 and active dropped to 2 with
                    // inactive [A, B], A moves up and B stays inactive.
                    if (Session.Party.ActivePlayers.Count < Party.MaxActiveMembers && Session.Party.InactivePlayers.Count > 0)
                    {
                        lock (Session.PreloaderLock)
                        {
                            Thread preloadThread = null;
                            if (Session.Preloader.ContainsKey(Session.CombatContent))
                            {
                                preloadThread = Session.Preloader[Session.CombatContent];
                            }
                            if (preloadThread != null)
                            {
                                Session.StopPreloader(preloadThread);
                            }
                        }

                        while (Session.Party.ActivePlayers.Count < Party.MaxActiveMembers && Session.Party.InactivePlayers.Count > 0)
                        {
                            Session.Party.ActivePlayers.Add(Session.Party.InactivePlayers[0]);
                            Session.Party.InactivePlayers.RemoveAt(0);
                        }
                    }
                }
                else if (movementEntry.MakePartyLeader)
                {
                    Player player = Session.Party.AllPlayersFind(delegate(Player p) { return p.Name == movementEntry.CharacterName; });
                    if (player != null)
                    {
                        TileEngine.PartyLeaderPosition.Character = player;
                    }
                }

                // Map positions are matched by character name. The first match is the one that
                // gets moved.
                PlayerPosition playerPosition = TileEngine.Map.NpcPositions.Find(delegate(PlayerPosition playerPos) { return playerPos.Character.Name == movementEntry.CharacterName; });

                if (playerPosition == null)
                {
                    // retrieve any NPCs on the current map that are not already in the Npc Position list
                    Npc hiddenNpc = TileEngine.Map.HiddenNpcList.Find(delegate(Npc n) { return n.Name == movementEntry.CharacterName; });
                    if (hiddenNpc != null)
                    {
                        // The hidden NPC is added to the map's position list, so later lookups in
                        // moveCharacter find it.
                        playerPosition = new PlayerPosition();
                        playerPosition.Npc = hiddenNpc;
                        playerPosition.NpcName = hiddenNpc.Name;
                        playerPosition.Character = hiddenNpc;
                        playerPosition.CharacterName = hiddenNpc.Name;
                        TileEngine.Map.NpcPositions.Add(playerPosition);
                    }
                }

                // party members entering
                if (playerPosition == null)
                {
                    Player partyPlayer = Session.Party.ActivePlayers.Find(delegate(Player player) { return player.Name == movementEntry.CharacterName; });
                    if (partyPlayer != null)
                    {
                        // The party member gets a map position holding only the character. Unlike
                        // the NPC case, no Npc fields are set.
                        playerPosition = new PlayerPosition();
                        playerPosition.Character = partyPlayer;
                        playerPosition.CharacterName = partyPlayer.Name;
                        TileEngine.Map.NpcPositions.Add(playerPosition);
                    }
                }

                // the player is already removed from the map or is not meant to be on the map
                if (playerPosition == null)
                {
                    // Off-map work is only done when OnMap names a map.
                    if (!String.IsNullOrEmpty(movementEntry.OnMap))
                    {
                        if (movementEntry.SpawnMapPosition != Point.Zero)
                        {
                            // Save data is keyed by character name and the map content name with
                            // the "Maps" prefix. An existing record is updated in place, otherwise
                            // a new one is added, so each character keeps one record per map.
                            NpcPlayerPositionSaveData playerPosSaveData = Session.PreviousNpcPositions.Find(delegate(NpcPlayerPositionSaveData pos) { return pos.CharacterName == movementEntry.CharacterName && pos.MapContentName == Path.Combine("Maps", movementEntry.OnMap); });
                            if (playerPosSaveData != null)
                            {
                                playerPosSaveData.TilePosition = movementEntry.SpawnMapPosition;
                                playerPosSaveData.UpdateDirectionFromString(movementEntry.Direction);
                            }
                            else
                            {
                                NpcPlayerPositionSaveData npcPlayerSaveData = new NpcPlayerPositionSaveData();
                                npcPlayerSaveData.CharacterName = movementEntry.CharacterName;
                                npcPlayerSaveData.NpcName = movementEntry.CharacterName;
                                npcPlayerSaveData.TilePosition = movementEntry.SpawnMapPosition;
                                npcPlayerSaveData.UpdateDirectionFromString(movementEntry.Direction);
                                npcPlayerSaveData.MapContentName = Path.Combine("Maps", movementEntry.OnMap);
                                Session.PreviousNpcPositions.Add(npcPlayerSaveData);
                            }
                        }

                        if (movementEntry.Remove)
                        {
                            // Saved positions are matched here with EndsWith rather than equality.
                            // The removal record gets the "Maps" prefix only when OnMap does not
                            // already start with it.
                            Session.PreviousNpcPositions.RemoveAll(delegate(NpcPlayerPositionSaveData pos) { return pos.CharacterName == movementEntry.CharacterName && pos.MapContentName.EndsWith(movementEntry.OnMap); });
                            RemovedMapAssetSaveData removedNpcData = new RemovedMapAssetSaveData((movementEntry.OnMap.StartsWith("Maps\\") ? movementEntry.OnMap : Path.Combine("Maps", movementEntry.OnMap)), movementEntry.CharacterName);
                            Session.RemovedNpcs.Add(removedNpcData);
                        }
                    }
                }
                else
                {
                    // Before spawning at a new tile, the character goes back to its default
                    // sprites and all animations stop. This way no held pose or custom sprite from
                    // an earlier entry carries over.
                    if (movementEntry.SpawnMapPosition != Point.Zero)
                    {
                        playerPosition.Character.HoldLastFrame = false;
                        playerPosition.Character.CustomMapSprite = playerPosition.Character.MapSprite;
                        playerPosition.Character.CurrentMapSprite = playerPosition.Character.CustomMapSprite;
                        playerPosition.Character.CustomWalkingSprite = playerPosition.Character.WalkingSprite;
                        playerPosition.Character.CurrentWalkingSprite = playerPosition.Character.CustomWalkingSprite;
                        playerPosition.Character.CurrentAnimationName = null;
                        playerPosition.Character.ResetAnimation(false);

                        foreach (AnimatingSprite mapSprite in playerPosition.Character.MapSprites)
                        {
                            mapSprite.StopAnimation();
                        }

                        foreach (AnimatingSprite walkingSprite in playerPosition.Character.WalkingSprites)
                        {
                            walkingSprite.StopAnimation();
                        }

                        if (playerPosition.Character.MapSprite != null)
                        {
                            playerPosition.Character.MapSprite.StopAnimation();
                        }
                        if (playerPosition.Character.WalkingSprite != null)
                        {
                            playerPosition.Character.WalkingSprite.StopAnimation();
                        }

                        playerPosition.TilePosition = movementEntry.SpawnMapPosition;
                    }
                    // The party leader's own position is never removed from the map, even when
                    // Remove is set.
                    if (movementEntry.Remove && playerPosition != TileEngine.PartyLeaderPosition)
                    {
                        Session.RemoveNpc(TileEngine.Map.NpcEntries.Find(delegate(MapEntry<Npc> entry) { return entry.Content != null && entry.Content.Name == movementEntry.CharacterName; }));
                        TileEngine.Map.NpcPositions.Remove(playerPosition);
                    }

                    // A custom sprite is chosen by texture name. When no sprite matches, the
                    // default map sprite is used instead.
                    if (movementEntry.MapSpriteName != null)
                    {
                        AnimatingSprite customMapSprite = playerPosition.Character.MapSprites.Find(delegate(AnimatingSprite mapSprite) { return mapSprite.TextureName == movementEntry.MapSpriteName; });
                        if (customMapSprite != null)
                        {
                            playerPosition.Character.CustomMapSprite = customMapSprite;
                        }
                        else
                        {
                            playerPosition.Character.CustomMapSprite = playerPosition.Character.MapSprite;
                        }

                        playerPosition.Character.CurrentMapSprite = playerPosition.Character.CustomMapSprite;
                    }
                    if (movementEntry.WalkingSpriteName != null)
                    {
                        AnimatingSprite customWalkingSprite = playerPosition.Character.WalkingSprites.Find(delegate(AnimatingSprite walkingSprite) { return walkingSprite.TextureName == movementEntry.WalkingSpriteName; });
                        if (customWalkingSprite != null)
                        {
                            playerPosition.Character.CustomWalkingSprite = customWalkingSprite;
                        }
                        else
                        {
                            playerPosition.Character.CustomWalkingSprite = playerPosition.Character.WalkingSprite;
                        }

                        playerPosition.Character.CurrentWalkingSprite = playerPosition.Character.CustomWalkingSprite;
                    }
                    // Every sprite is reset so the named animation starts from its first frame.
                    // HoldLastFrame then keeps it from being cleared when the next entry begins.
                    if (movementEntry.PlayAnimation != null)
                    {
                        foreach (AnimatingSprite mapSprite in playerPosition.Character.MapSprites)
                        {
                            mapSprite.ResetAnimation();
                        }

                        foreach (AnimatingSprite walkingSprite in playerPosition.Character.WalkingSprites)
                        {
                            walkingSprite.ResetAnimation();
                        }

                        if (playerPosition.Character.MapSprite != null)
                        {
                            playerPosition.Character.MapSprite.ResetAnimation();
                        }
                        if (playerPosition.Character.WalkingSprite != null)
                        {
                            playerPosition.Character.WalkingSprite.ResetAnimation();
                        }

                        playerPosition.Character.CurrentAnimationName = movementEntry.PlayAnimation;
                        playerPosition.Character.HoldLastFrame = true;
                    }
                    if (movementEntry.ResetCurrentSprite)
                    {
                        playerPosition.Character.HoldLastFrame = false;
                    }
                    // A relative target is turned into an absolute tile once, from the current
                    // tile. For example, tile (5, 7) plus (0, -3) gives (5, 4). Because MoveToAbs
                    // is then non-zero, a second pass would not add the offset again.
                    if (movementEntry.MoveToAbs == Point.Zero && movementEntry.MoveToRel != Point.Zero)
                    {
                        movementEntry.MoveToAbs = new Point(playerPosition.TilePosition.X + movementEntry.MoveToRel.X, playerPosition.TilePosition.Y + movementEntry.MoveToRel.Y);
                    }
                    if (movementEntry.MovementSpeed == 0f)
                    {
                        movementEntry.MovementSpeed = TileEngine.PartyLeaderMovementSpeed;
                    }

                    // Facing is applied last, after any spawn teleport.
                    playerPosition.UpdateDirectionFromString(movementEntry.Direction);
                }
            }
        }

        /// <summary>
        /// Advances one character one frame toward its target. It returns the tile-space direction
        /// it used, or zero once the movement is finished. Update ignores the return value;
        /// progress is tracked through MovementComplete, which readyForNextEntry checks.
        /// </summary>
        static Vector2 moveCharacter(Dialogue dialogue, MovementEntry movementEntry)
        {
            if (movementEntry.MovementComplete)
            {
                return Vector2.Zero;
            }

            // Unlike the lookup in setUpCharacters, this one skips positions without a character.
            PlayerPosition playerPosition = TileEngine.Map.NpcPositions.Find(delegate(PlayerPosition playerPos) { return playerPos.Character != null && playerPos.Character.Name == movementEntry.CharacterName; });
            if (playerPosition == null)
            {
                // A character missing from the map counts as finished, so it cannot block the
                // entry.
                movementEntry.MovementComplete = true;
                return Vector2.Zero;
            }

            Vector2 direction = Vector2.Zero;

            // Without a target the direction stays zero. TileEngine.MoveCharacter is still called
            // with it.
            if (movementEntry.MoveToAbs != Point.Zero)
            {
                direction.X = movementEntry.MoveToAbs.X - playerPosition.TilePosition.X;
                direction.Y = movementEntry.MoveToAbs.Y - playerPosition.TilePosition.Y;

                // When both axes differ, the preferred axis is kept and the other is dropped for
                // this frame. Example: target (5, 4) from (2, 7) gives (3, -3), and "Vertical"
                // makes it (0, -3). Without a preference both axes are kept.
                if (direction.X != 0.0f && direction.Y != 0.0f)
                {
                    if (String.Compare(movementEntry.PreferredMovementDirection, "Vertical", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        direction.X = 0f;
                    }
                    else if (String.Compare(movementEntry.PreferredMovementDirection, "Horizontal", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        direction.Y = 0f;
                    }
                }
            }

            bool movementCompleted = TileEngine.MoveCharacter(playerPosition, direction, movementEntry.MovementSpeed);
            Animation currentAnim = playerPosition.Character.CurrentAnimation;
            // When MoveCharacter returns false, the movement ends unless a non-looping animation
            // is running. A one-shot animation keeps the entry open until the current map or
            // walking sprite reports its playback complete.
            if (!movementCompleted)
            {
                if (currentAnim == null || currentAnim.IsLoop)
                {
                    movementEntry.MovementComplete = true;
                    return Vector2.Zero;
                }
                else if ((playerPosition.Character.CurrentMapSprite != null && playerPosition.Character.CurrentMapSprite.IsPlaybackComplete)
                    || (playerPosition.Character.CurrentWalkingSprite != null && playerPosition.Character.CurrentWalkingSprite.IsPlaybackComplete))
                {
                    movementEntry.MovementComplete = true;
                    return Vector2.Zero;
                }
            }

            return direction;
        }

        /// <summary>
        /// Reports whether the current entry may be left. That needs four things: the minimum time
        /// has run out, the camera pan is done, every movement entry is complete, and any fade
        /// layer has finished. If no fade layer exists, the fade condition is skipped.
        /// </summary>
        static bool readyForNextEntry(Dialogue dialogue)
        {
            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;
            if (currentEntry.CurrentMinTimeActive > 0)
            {
                return false;
            }
            if (!cameraMovementComplete(dialogue))
            {
                return false;
            }
            foreach (MovementEntry movementEntry in currentEntry.MovementEntries)
            {
                if (!movementEntry.MovementComplete)
                {
                    return false;
                }
            }

            if (dialogue.CurrentDialogueEntry.FadeOut ||
                dialogue.CurrentDialogueEntry.FadeIn ||
                dialogue.CurrentDialogueEntry.FadeOutToWhite ||
                dialogue.CurrentDialogueEntry.FadeInFromWhite)
            {
                if (TileEngine.Map.FadingLayer != null)
                {
                    if (!TileEngine.Map.FadingLayer.Finished)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <returns>Returns true if there was another entry. Returns false at the end of the dialogue.</returns>
        static bool switchToNextEntry(Dialogue dialogue)
        {
            // The previous entry is recorded even at the end of the list, so it is kept when the
            // current entry becomes null.
            dialogue.PreviousDialogueEntry = dialogue.CurrentDialogueEntry;
            if (dialogue.DialogueList.Count <= dialogue.CurrentEntry + 1)
            {
                dialogue.CurrentDialogueEntry = null;
                return false;
            }
            dialogue.CurrentDialogueEntry = dialogue.DialogueList[dialogue.CurrentEntry + 1];
            dialogue.CurrentEntry++;

            // On a missing required item, the index has already moved on but no setup runs.
            // Callers that check the result end the dialogue here.
            if (dialogue.CurrentDialogueEntry.RequiredItem != null && !Session.Party.InventoryContains(dialogue.CurrentDialogueEntry.RequiredItem))
            {
                return false;
            }

            // Inventory changes happen the moment the entry is entered, before the player sees its
            // text.
            if (dialogue.CurrentDialogueEntry.ItemToAdd != null)
            {
                Session.Party.AddToInventory(dialogue.CurrentDialogueEntry.ItemToAdd.Content, dialogue.CurrentDialogueEntry.ItemToAdd.Count);
            }
            if (dialogue.CurrentDialogueEntry.ItemToRemove != null)
            {
                Session.Party.RemoveFromInventory(dialogue.CurrentDialogueEntry.ItemToRemove.Content, dialogue.CurrentDialogueEntry.ItemToRemove.Count);
            }

            // An entry without text that follows an auto-continued entry inherits its speaker,
            // portrait and text, unless the advance was confirmed. This keeps the same textbox on
            // screen through action-only steps.
            if (dialogue.PreviousDialogueEntry != null && dialogue.CurrentDialogueEntry.Text == null && dialogue.PreviousDialogueEntry.AutoContinueBool && !dialogue.SwitchToNextEntryConfirmed)
            {
                dialogue.CurrentDialogueEntry.CharacterName = dialogue.PreviousDialogueEntry.CharacterName;
                dialogue.CurrentDialogueEntry.CharacterPortrait = dialogue.PreviousDialogueEntry.CharacterPortrait;
                dialogue.CurrentDialogueEntry.CharacterPortraitName = dialogue.PreviousDialogueEntry.CharacterPortraitName;
                dialogue.CurrentDialogueEntry.Text = dialogue.PreviousDialogueEntry.Text;
            }
            // AutoContinue value 2 means auto-continue only when the entry has no text. It is
            // checked after the carry-over, so inherited text turns it off.
            if (dialogue.CurrentDialogueEntry.AutoContinue == 2)
            {
                dialogue.CurrentDialogueEntry.AutoContinueBool = dialogue.CurrentDialogueEntry.Text == null;
            }

            // Animations are cleared for characters not holding a pose. This runs before
            // setUpCharacters, which may start new ones.
            foreach (PlayerPosition playerPos in TileEngine.Map.NpcPositions)
            {
                if (playerPos.Character != null && !playerPos.Character.HoldLastFrame)
                {
                    playerPos.Character.CurrentAnimationName = null;
                }
            }

            // The camera is set up before the characters, so an absolute pan is measured before
            // any spawn or removal in this entry.
            setUpCamera(dialogue);
            setUpCharacters(dialogue);

            if (!String.IsNullOrEmpty(dialogue.CurrentDialogueEntry.SoundEffect))
            {
                AudioManager.PlayCue(dialogue.CurrentDialogueEntry.SoundEffect);
            }

            if (!String.IsNullOrEmpty(dialogue.CurrentDialogueEntry.PlayMusic))
            {
                AudioManager.PlayMusic(dialogue.CurrentDialogueEntry.PlayMusic);
            }

            if (!String.IsNullOrEmpty(dialogue.CurrentDialogueEntry.PushMusic))
            {
                AudioManager.PushMusic(dialogue.CurrentDialogueEntry.PushMusic);
            }

            if (dialogue.CurrentDialogueEntry.PopMusic)
            {
                AudioManager.PopMusic();
            }

            // Only one fade starts, checked in the order listed. Each takes a clone of the shared
            // template, so the template itself is never modified.
            if (dialogue.CurrentDialogueEntry.FadeOut)
            {
                TileEngine.Map.FadingLayer = CutsceneEngine.FadeOutCutscene.Clone() as Cutscene;
                CutsceneEngine.Initialize(TileEngine.Map.FadingLayer, true);
            }
            else if (dialogue.CurrentDialogueEntry.FadeIn)
            {
                TileEngine.Map.FadingLayer = CutsceneEngine.FadeInCutscene.Clone() as Cutscene;
                CutsceneEngine.Initialize(TileEngine.Map.FadingLayer, true);
                // A fade-in starts fully black, so the screen is covered from the first frame.
                TileEngine.Map.FadingLayer.Black.Alpha = 1f;
            }
            else if (dialogue.CurrentDialogueEntry.FadeOutToWhite)
            {
                TileEngine.Map.FadingLayer = CutsceneEngine.FadeOutToWhiteCutscene.Clone() as Cutscene;
                CutsceneEngine.Initialize(TileEngine.Map.FadingLayer, true);
            }
            else if (dialogue.CurrentDialogueEntry.FadeInFromWhite)
            {
                TileEngine.Map.FadingLayer = CutsceneEngine.FadeInFromWhiteCutscene.Clone() as Cutscene;
                CutsceneEngine.Initialize(TileEngine.Map.FadingLayer, true);
                TileEngine.Map.FadingLayer.White.Alpha = 1f;
            }

            return true;
        }

        /// <summary>
        /// Called each frame. It first advances the entry if allowed, then steps the camera, shake,
        /// movements, timer and fade for whichever entry is now current.
        /// </summary>
        public static void Update(Dialogue dialogue, GameTime gameTime)
        {
            if (dialogue.CurrentDialogueEntry == null)
            {
                dialogue.Finished = true;
                return;
            }

            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;

            // After a map change the next entry is entered at once, without waiting for
            // readyForNextEntry.
            if (dialogue.MapChangeInProgress)
            {
                dialogue.MapChangeInProgress = false;
                if (!switchToNextEntry(dialogue))
                {
                    dialogue.Finished = true;
                    if (TileEngine.PartyLeaderPosition.Character != null)
                    {
                        TileEngine.PartyLeaderPosition.Character.HoldLastFrame = false;
                    }
                    return;
                }
                dialogue.SwitchToNextEntryConfirmed = false;
                return;
            }

            // Advancing needs either a confirmation or an auto-continuing entry, and in both cases
            // readiness.
            if (dialogue.SwitchToNextEntryConfirmed || currentEntry.AutoContinueBool)
            {
                if (readyForNextEntry(dialogue))
                {
                    // A chest or store is encountered and advancing continues in the same frame.
                    // Combat, a set savepoint, a portal or a jump all return and leave this entry
                    // current.
                    if (currentEntry.ChestToEncounter != null)
                    {
                        MapEntry<Chest> chestToEncounter = new MapEntry<Chest>();
                        chestToEncounter.Content = currentEntry.ChestToEncounter;
                        Session.EncounterChest(chestToEncounter);
                    }
                    else if (currentEntry.StoreToEncounter != null)
                    {
                        MapEntry<Store> storeToEncounter = new MapEntry<Store>();
                        storeToEncounter.Content = currentEntry.StoreToEncounter;
                        Session.EncounterStore(storeToEncounter);
                    }
                    else if (currentEntry.Combat != null)
                    {
                        return;
                    }
                    else if (currentEntry.Savepoint != null)
                    {
                        if (currentEntry.Savepoint.Savepoint != null)
                        {
                            return;
                        }
                    }

                    if (!String.IsNullOrEmpty(currentEntry.EnterPortal))
                    {
                        return;
                    }

                    if (!String.IsNullOrEmpty(currentEntry.JumpToDialogue))
                    {
                        // For a jump, the current entry is recorded as previous and the
                        // confirmation is cleared. The next entry is not entered here.
                        dialogue.PreviousDialogueEntry = dialogue.CurrentDialogueEntry;
                        dialogue.SwitchToNextEntryConfirmed = false;
                        return;
                    }

                    if (!switchToNextEntry(dialogue))
                    {
                        dialogue.Finished = true;
                        if (TileEngine.PartyLeaderPosition.Character != null)
                        {
                            TileEngine.PartyLeaderPosition.Character.HoldLastFrame = false;
                        }
                        return;
                    }
                    dialogue.SwitchToNextEntryConfirmed = false;
                    // The rest of this frame works on the newly entered entry.
                    currentEntry = dialogue.CurrentDialogueEntry;
                }
            }

            // Moves the camera by one step, clamped to the distance left. For example, 64 pixels
            // at a step of 3 takes 21 full steps, then a final step of 1.
            if (!cameraMovementComplete(dialogue))
            {
                Vector2 camMovement = currentEntry.CameraMovement;
                if (camMovement.Length() > currentEntry.RemainingRelMovement.Length())
                {
                    camMovement = currentEntry.RemainingRelMovement;
                }
                currentEntry.RemainingRelMovement = currentEntry.RemainingRelMovement - camMovement;
                // The map origin moves against the pan, which brings the view toward the target.
                TileEngine.MapOriginPosition -= camMovement;
            }

            if (!cameraShakingComplete(dialogue))
            {
                Vector2 shakeMovement = currentEntry.RemainingCameraShakeMovement;
                // The shake leg moves at its own speed along its direction, and the last step is
                // clamped like the pan.
                shakeMovement.Normalize();
                shakeMovement *= currentEntry.CurrentCameraShakeSpeed;
                if (shakeMovement.Length() > currentEntry.RemainingCameraShakeMovement.Length())
                {
                    shakeMovement = currentEntry.RemainingCameraShakeMovement;
                }
                currentEntry.RemainingCameraShakeMovement = currentEntry.RemainingCameraShakeMovement - shakeMovement;
                TileEngine.MapOriginPosition -= shakeMovement;
            }
            // Checked again after the step, so a new leg starts in the same frame the old one
            // ends. The shake continues for as long as the entry defines a range.
            if (cameraShakingComplete(dialogue))
            {
                setUpCameraShaking(dialogue);
            }

            // Every movement entry gets one step per frame.
            foreach (MovementEntry movementEntry in currentEntry.MovementEntries)
            {
                moveCharacter(dialogue, movementEntry);
            }

            // The minimum-time countdown drops by the frame's elapsed milliseconds.
            // readyForNextEntry waits until it is no longer positive.
            currentEntry.CurrentMinTimeActive -= gameTime.ElapsedGameTime.Milliseconds;

            // The fading layer only updates while the current entry declares a fade. A later entry
            // without a fade leaves it where it stopped.
            if (dialogue.CurrentDialogueEntry.FadeIn ||
                dialogue.CurrentDialogueEntry.FadeOut ||
                dialogue.CurrentDialogueEntry.FadeInFromWhite ||
                dialogue.CurrentDialogueEntry.FadeOutToWhite)
            {
                if (TileEngine.Map.FadingLayer != null)
                {
                    CutsceneEngine.Update(TileEngine.Map.FadingLayer, gameTime);
                }
            }
        }

        /// <summary>
        /// Draws the textbox, the optional speaker name, the wrapped text and the optional portrait
        /// for the current entry.
        /// </summary>
        public static void Draw(Dialogue dialogue, SpriteBatch spriteBatch, GameTime gameTime)
        {
            DialogueEntry currentEntry = dialogue.CurrentDialogueEntry;
            
            // The textbox is centered horizontally, with its top a fixed offset above the viewport
            // bottom. For example, with ViewportCenter.X at 640, viewport height 720 and a texture
            // width of 800, it is drawn at (240, 504).
            Vector2 position = new Vector2(TileEngine.ViewportCenter.X - dialogue.TextboxTexture.Width / 2, TileEngine.Viewport.Height - dialogueTextboxVerticalOffset);


            // Nothing is drawn when there is no entry or no text. It is also hidden once the entry
            // is confirmed, whether it is still waiting to be ready or is auto-continuing.
            if (currentEntry == null || currentEntry.Text == null || (dialogue.SwitchToNextEntryConfirmed && (!readyForNextEntry(dialogue) || currentEntry.AutoContinueBool)))
            {
                return;
            }

            spriteBatch.Draw(dialogue.TextboxTexture, position, Color.White);

            if (currentEntry.CharacterName != null)
            {
                spriteBatch.DrawString(Fonts.CharaNamesFont, currentEntry.CharacterName, position + dialogueNamePosition, Color.White);
            }

            // The text is drawn inside the Dialogue.MaxWidth and MaxHeight limits, starting below
            // the name line.
            Fonts.DrawText(currentEntry.Text, spriteBatch, dialogue.DialogueFont, Color.White, position + dialogueTextPosition, Dialogue.MaxWidth, Dialogue.MaxHeight);
            // The portrait is drawn after the text, so it is layered over the textbox where they
            // overlap.
            if (currentEntry.CharacterPortrait != null)
            {
                spriteBatch.Draw(currentEntry.CharacterPortrait, dialogueAvatarPosition, Color.White);
            }
        }
    }
}
