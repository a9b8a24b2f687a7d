/*
 * Runs scripted scenes as a tree in which each Cutscene holds a list of States and each State
 * holds child Cutscenes, with only each cutscene's CurrentState active. Initialize must run first:
 * it builds the black and white overlay images, shares the root's image list, overlays and
 * dialogue stack with every cutscene in the tree, and sets up each reachable cutscene's first
 * state. Each frame Update walks the active tree breadth first, fading overlays, moving and
 * rotating each cutscene's named image and advancing states once their timers and child cutscenes
 * are done. When playbackFinished reports the whole tree complete, Update sets Finished instead.
 * Draw renders the shared images by level, the two overlays and the top unfinished dialogue.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Holds no per-scene state of its own; the static textures must be set before Initialize, and
    /// ScreenManager before Draw.
    /// </summary>
    public static class CutsceneEngine
    {
        /// <summary>
        /// Callback type that the tree walkers run on each visited cutscene.
        /// </summary>
        public delegate void CutsceneDelegate(Cutscene c);

        public static Cutscene FadeOutCutscene { get; set; }
        public static Cutscene FadeInCutscene { get; set; }
        public static Cutscene FadeOutToWhiteCutscene { get; set; }
        public static Cutscene FadeInFromWhiteCutscene { get; set; }
        /// <summary>
        /// Initialize reads this texture's Width and Height for the overlay sprite, so it must be
        /// non-null by then, as must WhiteTexture.
        /// </summary>
        public static Texture2D BlackTexture { get; set; }
        public static Texture2D WhiteTexture { get; set; }
        /// <summary>
        /// Supplies the viewport size that Draw stretches both overlays to.
        /// </summary>
        public static ScreenManager ScreenManager { get; set; }

        /// <summary>
        /// Prepares one cutscene for playback: selects its first state, applies its settings to the
        /// image named by ImageName, starts the movement and rotation counters, rolls the state
        /// timers, pushes its dialogue and starts its audio. It runs each time the cutscene's
        /// parent state is entered, so entering a state again resets all of these values.
        /// </summary>
        private static CutsceneDelegate initCutsceneDelegate = delegate(Cutscene cutscene)
        {
            // Playback restarts at the first state; an empty States list leaves CurrentState as it
            // was.
            if (cutscene.States.Count > 0)
                cutscene.CurrentState = cutscene.States[0];
            Image image = cutscene.Images.Find(im => im.Name == cutscene.ImageName);
            if (image != null)
            {
                // A Level of 0 keeps the image's own draw level.
                if (cutscene.Level != 0)
                    image.Level = cutscene.Level;
                image.Visible = cutscene.Visible;
                // Saved before any Warp, so AbsolutePos measures its distance from where the image
                // stands now.
                image.PreviousPosition = image.Position;
                switch (cutscene.MovingType)
                {
                    case "Warp":
                        image.Position = cutscene.Move;
                        break;
                    case "RelativePos":
                        // RelativePos travels Move itself: Move (30,0) carries the image 30 pixels
                        // right of wherever it is.
                        cutscene.RemainingRelMvmt = cutscene.Move;
                        break;
                    case "AbsolutePos":
                        // AbsolutePos turns the target into a remainder: an image at (100,50) with
                        // Move (130,50) has (30,0) left to travel.
                        cutscene.RemainingRelMvmt = cutscene.Move - image.PreviousPosition;
                        break;
                    case "Direction":
                        // Direction keeps only Move's direction, which updateImage scales by
                        // MovingSpeed. A zero Move is skipped because normalizing it would give
                        // NaN.
                        if (cutscene.Move != Vector2.Zero)
                            cutscene.Move.Normalize();
                        break;
                }
                // Converts degrees to radians, e.g. 90 becomes about 1.571. A negative angle gives
                // a negative remainder, which updateImage counts up to zero.
                cutscene.RemainingRotation = (float)((cutscene.RotationAngle / 360f) * Math.PI * 2);
            }
            if (cutscene.CurrentState != null)
                initializeState(cutscene.CurrentState);
            if (cutscene.Dialogue != null)
            {
                // The dialogue is pushed only when some entry has text, and switchToNextState pops
                // under the same test, which keeps the shared stack balanced.
                DialogueEngine.Initialize(cutscene.Dialogue);
                if (!cutscene.Dialogue.DialogueList.TrueForAll(entry => entry.Text == null))
                    cutscene.DialogueStack.Push(cutscene.Dialogue);
            }
            // Update counts these down in milliseconds; while any is positive, playbackFinished
            // stays false.
            cutscene.RemainingFadeOutTime = cutscene.FadeOutTime;
            cutscene.RemainingFadeInTime = cutscene.FadeInTime;
            cutscene.RemainingFadeOutToWhiteTime = cutscene.FadeOutToWhiteTime;
            cutscene.RemainingFadeInFromWhiteTime = cutscene.FadeInFromWhiteTime;
            if (!String.IsNullOrEmpty(cutscene.SoundEffect))
                AudioManager.PlayCue(cutscene.SoundEffect);
            if (!String.IsNullOrEmpty(cutscene.PlayMusic))
                AudioManager.PlayMusic(cutscene.PlayMusic);
            if (!String.IsNullOrEmpty(cutscene.PushMusic))
                AudioManager.PushMusic(cutscene.PushMusic);
            if (cutscene.PopMusic)
                AudioManager.PopMusic();
        };

        /// <summary>
        /// Visits the cutscene and then, breadth first, only the cutscenes of each visited
        /// cutscene's current state. The delegate runs before the children are enqueued, so a
        /// delegate that changes CurrentState, as initCutsceneDelegate does, steers the walk into
        /// the newly chosen state.
        /// </summary>
        private static void forAllCutscenesOfCurrentState(Cutscene cutscene, CutsceneDelegate csDelegate)
        {
            Queue<Cutscene> toHandle = new Queue<Cutscene>();
            toHandle.Enqueue(cutscene);
            while (toHandle.Count > 0)
            {
                Cutscene currCs = toHandle.Dequeue();
                csDelegate(currCs);
                if(currCs.CurrentState != null)
                    foreach (Cutscene c in currCs.CurrentState.Cutscenes)
                        toHandle.Enqueue(c);
            }
        }

        /// <summary>
        /// Visits every cutscene in every state, breadth first, active or not, for setup that must
        /// reach states entered later.
        /// </summary>
        public static void ForAllCutscenes(Cutscene cutscene, CutsceneDelegate csDelegate)
        {
            Queue<Cutscene> toHandle = new Queue<Cutscene>();
            toHandle.Enqueue(cutscene);
            while (toHandle.Count > 0)
            {
                Cutscene currCs = toHandle.Dequeue();
                csDelegate(currCs);
                foreach (State state in currCs.States)
                    foreach (Cutscene c in state.Cutscenes)
                        toHandle.Enqueue(c);
            }
        }

        public static void Initialize(Cutscene cutscene, bool embeddedCutscene)
        {
            // Embedded scenes never wait on dialogue, and their Direction movers and zero-angle
            // spinners never count as finished, so such a mover keeps its state from advancing
            // unless a maximum time forces the switch.
            if (embeddedCutscene)
            {
                ForAllCutscenes(cutscene, delegate(Cutscene cs)
                {
                    cs.WaitForDialogue = false;
                    cs.AllowInfiniteMovement = true;
                });
            }

            // The black overlay starts fully transparent and is a single-frame sprite sized to the
            // whole texture; Update raises its Alpha during a fade.
            Image black = new Image();
            black.Name = "OverlayScreen";
            black.Alpha = 0;
            black.Position = Vector2.Zero;
            black.PreviousPosition = Vector2.Zero;
            black.Tile = false;
            black.Visible = true;
            black.Sprite = new AnimatingSprite();
            black.Sprite.Texture = BlackTexture;
            black.Sprite.FrameDimensions = new Point(black.Sprite.Texture.Width, black.Sprite.Texture.Height);
            black.Sprite.FramesPerRow = 1;
            Animation blackAni = new Animation("Default", 1, 1, 1000, true);
            black.Sprite.AddAnimation(blackAni);
            black.Sprite.PlayAnimation("Default");

            // Same setup as the black overlay, used for fades to and from white.
            Image white = new Image();
            white.Name = "OverlayWhiteScreen";
            white.Alpha = 0;
            white.Position = Vector2.Zero;
            white.PreviousPosition = Vector2.Zero;
            white.Tile = false;
            white.Visible = true;
            white.Sprite = new AnimatingSprite();
            white.Sprite.Texture = WhiteTexture;
            white.Sprite.FrameDimensions = new Point(white.Sprite.Texture.Width, white.Sprite.Texture.Height);
            white.Sprite.FramesPerRow = 1;
            Animation whiteAni = new Animation("Default", 1, 1, 1000, true);
            white.Sprite.AddAnimation(whiteAni);
            white.Sprite.PlayAnimation("Default");

            cutscene.Black = black;
            cutscene.White = white;
            // Every cutscene in every state shares the root's image list, overlays and dialogue
            // stack, so a child's ImageName finds images held by the root and all dialogues go
            // onto one stack.
            ForAllCutscenes(cutscene, delegate(Cutscene cs)
            {
                cs.Images = cutscene.Images;
                cs.Black = cutscene.Black;
                cs.White = cutscene.White;
                cs.DialogueStack = cutscene.DialogueStack;
            });
            // Only the active path is initialized here; cutscenes in later states are initialized
            // by switchToNextState when their state is entered.
            forAllCutscenesOfCurrentState(cutscene, initCutsceneDelegate);
        }

        /// <summary>
        /// Walks depth first from the given state through the current states of its cutscenes,
        /// setting each countdown to its base time plus a random extra. Random.Next(n) returns 0 to
        /// n-1, or 0 when n is 0, so MinTimeActive 1000 with RandomAddMinTimeActive 500 yields 1000
        /// to 1499 ms; a negative extra makes Next throw.
        /// </summary>
        private static void initializeState(State state)
        {
            Stack<State> states = new Stack<State>();
            states.Push(state);
            while (states.Count > 0)
            {
                State currState = states.Pop();
                Random rand = new Random();
                currState.CurrentMinTimeActive = currState.MinTimeActive + rand.Next(currState.RandomAddMinTimeActive);
                currState.CurrentMaxTimeActive = currState.MaxTimeActive + rand.Next(currState.RandomAddMaxTimeActive);
                foreach (Cutscene cs in currState.Cutscenes)
                    if (cs.CurrentState != null)
                        states.Push(cs.CurrentState);
            }
        }

        /// <summary>
        /// Iterates internally over all cutscenes referenced by the current states of the given cutscene.
        /// </summary>
        /// <param name="cutscene">Fully initialized cutscene</param>
        /// <returns>True if playback finished, otherwise false</returns>
        private static bool playbackFinished(Cutscene cutscene, bool requireMinTimeActiveReached)
        {
            // Returns false at the first busy cutscene it meets. It returns true only when nothing
            // on the active path is fading, waiting on dialogue, moving, turning, or in a state
            // with a successor.
            Stack<Cutscene> cutscenes = new Stack<Cutscene>();
            cutscenes.Push(cutscene);
            while (cutscenes.Count > 0)
            {
                Cutscene topCutscene = cutscenes.Pop();
                if (topCutscene.RemainingFadeInTime > 0 ||
                    topCutscene.RemainingFadeOutTime > 0 ||
                    topCutscene.RemainingFadeInFromWhiteTime > 0 ||
                    topCutscene.RemainingFadeOutToWhiteTime > 0)
                    return false;
                if (topCutscene.Dialogue != null && topCutscene.WaitForDialogue && !topCutscene.Dialogue.Finished)
                    return false;
                if (!String.IsNullOrEmpty(topCutscene.ImageName))
                {
                    Image image = topCutscene.Images.Find(im => im.Name == topCutscene.ImageName);
                    if (image != null)
                    {
                        switch (topCutscene.MovingType)
                        {
                            case "AbsolutePos":
                            case "RelativePos":
                                // A finite move ends once updateImage has shrunk its remainder to
                                // zero.
                                if (topCutscene.RemainingRelMvmt != Vector2.Zero)
                                    return false;
                                break;
                            case "Direction":
                            case "SpeedAndDirection":
                                // Direction movement has no end point, so it blocks only when
                                // infinite movement is allowed and otherwise never holds up
                                // playback.
                                if (topCutscene.AllowInfiniteMovement)
                                    return false;
                                break;
                        }
                        // A finite turn blocks until its remainder is used up; a zero angle means
                        // endless spinning, which blocks only when infinite movement is allowed.
                        if (topCutscene.RotationSpeed != 0f &&
                            (topCutscene.RemainingRotation != 0 || (topCutscene.RotationAngle == 0 && topCutscene.AllowInfiniteMovement)))
                            return false;
                    }
                }

                if (topCutscene.CurrentState != null)
                {
                    // A NextState name that matches no state counts as the last state, matching
                    // switchToNextState, which then leaves CurrentState null.
                    if (!String.IsNullOrEmpty(topCutscene.CurrentState.NextState))
                    {
                        State nextState = topCutscene.States.Find(state => state.Name == topCutscene.CurrentState.NextState);
                        if(nextState != null)
                            return false;
                    }
                    else if (topCutscene.States.IndexOf(topCutscene.CurrentState) < topCutscene.States.Count - 1)
                        return false;

                    // cleanUp passes false when it judges children, so their unspent minimum time
                    // does not keep their images visible.
                    if (requireMinTimeActiveReached && topCutscene.CurrentState.CurrentMinTimeActive > 0)
                        return false;

                    // Only the current state's cutscenes are checked, not those in states not yet
                    // reached.
                    foreach (Cutscene cs in topCutscene.CurrentState.Cutscenes)
                        cutscenes.Push(cs);
                }
            }
            return true;
        }

        /// <summary>
        /// Leaves the current state: hides its cutscenes' images as their CleanUp settings ask,
        /// pops the dialogues they pushed, then moves to the named or next listed state and
        /// initializes it. With no successor, CurrentState becomes null, and playbackFinished then
        /// skips the state checks for this cutscene.
        /// </summary>
        private static void switchToNextState(Cutscene cutscene)
        {
            if (cutscene.CurrentState != null)
            {
                CutsceneDelegate resetCsDelegate =
                    delegate(Cutscene c)
                    {
                        // Uses the same test as the push in initCutsceneDelegate, so only
                        // dialogues that were pushed are popped.
                        if (c.Dialogue != null)
                        {
                            if (!c.Dialogue.DialogueList.TrueForAll(entry => entry.Text == null))
                                c.DialogueStack.Pop();
                        }
                    };

                foreach (Cutscene c in cutscene.CurrentState.Cutscenes)
                {
                    // The playback check is off here, so images are hidden whether or not the
                    // child finished, across all of its states.
                    cleanUp(c, c.CleanUpRec, false);
                    // Walks the child's active path, the same cutscenes whose dialogues were
                    // pushed on entry.
                    forAllCutscenesOfCurrentState(c, resetCsDelegate);
                }

                State nextState = null;
                if (!String.IsNullOrEmpty(cutscene.CurrentState.NextState))
                    nextState = cutscene.States.Find(state => state.Name == cutscene.CurrentState.NextState);
                else
                {
                    // States follow list order. After the last of three states, nextIndex is 3,
                    // which equals Count, so nextState stays null.
                    int nextIndex = cutscene.States.IndexOf(cutscene.CurrentState) + 1;
                    if (nextIndex < cutscene.States.Count)
                        nextState = cutscene.States[nextIndex];
                }
                cutscene.CurrentState = nextState;
                if (cutscene.CurrentState != null)
                {
                    initializeState(cutscene.CurrentState);
                    // The new state's cutscenes get full initialization, including choosing their
                    // own first state.
                    foreach (Cutscene c in cutscene.CurrentState.Cutscenes)
                        forAllCutscenesOfCurrentState(c, initCutsceneDelegate);
                }
            }
        }

        /// <summary>
        /// Hides the images of a cutscene and its descendants, keeping each one's hide flag on a
        /// parallel stack. Without requirePlaybackFinished, every cutscene in every state is
        /// visited; an image is hidden when its flag or CleanUp is set, and a child's flag is its
        /// parent's flag or its own CleanUpRec. With it, only active children are walked, an image
        /// is hidden only once that cutscene has finished, and a child inherits hiding only if it
        /// has finished too.
        /// </summary>
        private static void cleanUp(Cutscene c, bool recursive, bool requirePlaybackFinished)
        {
            Stack<Cutscene> cutscenes = new Stack<Cutscene>();
            // Popped in step with the cutscenes stack, so each cutscene receives the flag that was
            // pushed with it.
            Stack<bool> cleanUpStack = new Stack<bool>();
            cutscenes.Push(c);
            cleanUpStack.Push(recursive);
            while (cutscenes.Count > 0)
            {
                Cutscene topCutscene = cutscenes.Pop();
                bool cleanUp = cleanUpStack.Pop();
                if (!requirePlaybackFinished || playbackFinished(topCutscene, true))
                {
                    // A cutscene's own CleanUp hides its image even when no parent asked for it.
                    if (cleanUp || topCutscene.CleanUp)
                    {
                        Image im = topCutscene.Images.Find(image => image.Name == topCutscene.ImageName);
                        if (im != null)
                            im.Visible = false;
                    }
                }
                if (requirePlaybackFinished)
                {
                    if (topCutscene.CurrentState != null)
                    {
                        foreach (Cutscene cs in topCutscene.CurrentState.Cutscenes)
                        {
                            bool childCleanUp = (!requirePlaybackFinished || (requirePlaybackFinished && playbackFinished(cs, false))) && (cleanUp || cs.CleanUpRec);
                            cutscenes.Push(cs);
                            cleanUpStack.Push(childCleanUp);
                        }
                    }
                    // Hides every image in the shared list, including other cutscenes' images, on
                    // each per-frame call, whether or not this cutscene has finished.
                    if (topCutscene.HideAllImages)
                    {
                        foreach (Image image in topCutscene.Images)
                            image.Visible = false;
                    }
                }
                else
                {
                    foreach (State state in topCutscene.States)
                    {
                        foreach (Cutscene cs in state.Cutscenes)
                        {
                            bool childCleanUp = (!requirePlaybackFinished || (requirePlaybackFinished && playbackFinished(cs, false))) && (cleanUp || cs.CleanUpRec);
                            cutscenes.Push(cs);
                            cleanUpStack.Push(childCleanUp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves, turns and animates one image for one frame. Movement and rotation speeds apply
        /// per call rather than per millisecond; only the animation uses elapsed time. Every mode
        /// adds the camera movement scaled by ReactOnCamera.
        /// </summary>
        private static void updateImage(Cutscene cutscene, Image image, Vector2 previousCameraMovement, double elapsedTime)
        {
            switch (cutscene.MovingType)
            {
                case "None":
                    image.Position += previousCameraMovement * cutscene.ReactOnCamera;
                    break;
                // The jump itself happened in initCutsceneDelegate; after it the image only
                // follows the camera.
                case "Warp":
                    image.Position += previousCameraMovement * cutscene.ReactOnCamera;
                    break;
                case "Direction":
                case "SpeedAndDirection":
                    image.Position += (cutscene.Move * cutscene.MovingSpeed) + (previousCameraMovement * cutscene.ReactOnCamera);
                    // A tiled image wraps within one frame: with a 64-pixel frame, X 130 becomes
                    // 2. C#'s % keeps the sign, so X -70 becomes -6, which drawTiledImage covers
                    // by starting one frame earlier.
                    if (image.Tile)
                    {
                        float px = (image.Position.X % image.Sprite.FrameDimensions.X);
                        float py = (image.Position.Y % image.Sprite.FrameDimensions.Y);
                        if(px != image.Position.X || py != image.Position.Y)
                            image.Position = new Vector2(px, py);
                    }
                    break;
                case "RelativePos":
                case "AbsolutePos":
                    Vector2 currShift = cutscene.RemainingRelMvmt;
                    if (currShift != Vector2.Zero)
                        currShift.Normalize();
                    // Steps MovingSpeed pixels along the remainder, clamped to what is left: a
                    // remainder of (10,0) at speed 4 moves 4, 4, then 2, ending at exactly zero so
                    // playbackFinished can finish.
                    currShift *= cutscene.MovingSpeed;
                    if (currShift.Length() > cutscene.RemainingRelMvmt.Length())
                        currShift = cutscene.RemainingRelMvmt;
                    cutscene.RemainingRelMvmt -= currShift;
                    // The camera shift is added after the remainder is reduced, so it never counts
                    // toward the scripted distance.
                    currShift += previousCameraMovement * cutscene.ReactOnCamera;
                    image.Position += currShift;
                    break;
                default:
                    image.Position += previousCameraMovement * cutscene.ReactOnCamera;
                    break;
            }
            // A nonzero angle is a finite turn counted down in RemainingRotation; a zero angle
            // spins by RotationSpeed on every frame.
            if (cutscene.RotationAngle != 0)
            {
                if (cutscene.RemainingRotation != 0)
                {
                    // The speed's size is taken in the remainder's direction.
                    float rotationStep = Math.Sign(cutscene.RemainingRotation) * Math.Abs(cutscene.RotationSpeed);
                    // The last step takes exactly what remains instead of overshooting: 0.5 rad
                    // left at speed 0.2 turns 0.2, 0.2, then 0.1.
                    if (Math.Abs(rotationStep) >= Math.Abs(cutscene.RemainingRotation))
                    {
                        image.Rotation += cutscene.RemainingRotation;
                        cutscene.RemainingRotation = 0;
                    }
                    else
                    {
                        image.Rotation += rotationStep;
                        cutscene.RemainingRotation -= rotationStep;
                    }
                }
            }
            else
            {
                if(cutscene.RotationSpeed != 0)
                    image.Rotation += cutscene.RotationSpeed;
            }
            // The animation takes seconds, so the milliseconds are divided by 1000.
            image.Sprite.UpdateAnimation((float)(elapsedTime / 1000.0));
        }

        public static void Update(Cutscene cutscene, GameTime gameTime)
        {
            Update(cutscene, Vector2.Zero, gameTime);
        }

        /// <summary>
        /// Advances the active tree by one frame. If playbackFinished already holds, it only sets
        /// Finished; otherwise the delegate runs once per active cutscene, parents before children.
        /// </summary>
        public static void Update(Cutscene c, Vector2 previousCameraMovement, GameTime gameTime)
        {
            double elapsedGameTime = gameTime.ElapsedGameTime.TotalMilliseconds;
            CutsceneDelegate updateCutsceneDelegate = delegate(Cutscene cutscene)
            {
                // Fade-out takes precedence over fade-in on the same overlay, and the fade-in
                // countdown starts only after fade-out has run out, so a cutscene with both
                // darkens and then brightens. Each frame adds elapsed/FadeOutTime: 16 ms of a 1000
                // ms fade raises Alpha by 0.016, clamped at 1.
                if (cutscene.RemainingFadeOutTime > 0)
                {
                    float fadeAmount = (float)(elapsedGameTime / cutscene.FadeOutTime);
                    if (cutscene.Black.Alpha + fadeAmount >= 1f)
                        cutscene.Black.Alpha = 1f;
                    else
                        cutscene.Black.Alpha += fadeAmount;
                }
                else if (cutscene.RemainingFadeInTime > 0)
                {
                    float fadeAmount = (float)(elapsedGameTime / cutscene.FadeInTime);
                    if (cutscene.Black.Alpha - fadeAmount <= 0f)
                        cutscene.Black.Alpha = 0f;
                    else
                        cutscene.Black.Alpha -= fadeAmount;
                }
                if (cutscene.RemainingFadeOutToWhiteTime > 0)
                {
                    float fadeAmount = (float)(elapsedGameTime / cutscene.FadeOutToWhiteTime);
                    if (cutscene.White.Alpha + fadeAmount >= 1f)
                        cutscene.White.Alpha = 1f;
                    else
                        cutscene.White.Alpha += fadeAmount;
                }
                else if (cutscene.RemainingFadeInFromWhiteTime > 0)
                {
                    float fadeAmount = (float)(elapsedGameTime / cutscene.FadeInFromWhiteTime);
                    if (cutscene.White.Alpha - fadeAmount <= 0f)
                        cutscene.White.Alpha = 0f;
                    else
                        cutscene.White.Alpha -= fadeAmount;
                }

                // Updating the dialogue can scroll the map; the change in MapOriginPosition across
                // that call is added to the camera movement applied to images.
                Vector2 prevCampos = TileEngine.MapOriginPosition;
                if (cutscene.Dialogue != null)
                    DialogueEngine.Update(cutscene.Dialogue, gameTime);
                Vector2 currCampos = TileEngine.MapOriginPosition;
                Vector2 camposDiff = currCampos - prevCampos;
                // The delegate captures previousCameraMovement, so this shift accumulates and also
                // applies to every cutscene visited later in the same Update.
                previousCameraMovement += camposDiff;

                if (!String.IsNullOrEmpty(cutscene.ImageName))
                {
                    Image image = cutscene.Images.Find(im => im.Name == cutscene.ImageName);
                    if (image != null)
                    {
                        // Requested on every frame while this cutscene is active, not only on
                        // entry.
                        if (!String.IsNullOrEmpty(cutscene.PlayAnimation))
                            image.Sprite.PlayAnimation(cutscene.PlayAnimation);
                        updateImage(cutscene, image, previousCameraMovement, elapsedGameTime);
                    }
                }

                if (cutscene.CurrentState != null)
                {
                    bool forceSwitch = false;
                    // A switch can be forced only when a maximum time was configured; with both
                    // values zero, the state waits on its minimum time and its children alone.
                    if (cutscene.CurrentState.MaxTimeActive != 0 || cutscene.CurrentState.RandomAddMaxTimeActive != 0)
                        forceSwitch = cutscene.CurrentState.CurrentMaxTimeActive <= 0;
                    // TrueForAll is true for an empty list, so a state with no cutscenes moves on
                    // once its minimum time is spent.
                    if (forceSwitch || (cutscene.CurrentState.CurrentMinTimeActive <= 0 && 
                        cutscene.CurrentState.Cutscenes.TrueForAll(cs => playbackFinished(cs, true))))
                    {
                        // The children are enqueued after this delegate returns, so the new
                        // state's cutscenes get their first update in this same frame.
                        switchToNextState(cutscene);
                    }
                    else
                    {
                        foreach (Cutscene cs in cutscene.CurrentState.Cutscenes)
                            cleanUp(cs, cs.CleanUpRec, true);
                    }

                    // Timers are decremented after the switch check, so a newly entered state
                    // loses one frame of time at once. Leaving the last state leaves none.
                    if (cutscene.CurrentState != null && cutscene.CurrentState.CurrentMaxTimeActive > 0)
                        cutscene.CurrentState.CurrentMaxTimeActive -= elapsedGameTime;
                    if (cutscene.CurrentState != null && cutscene.CurrentState.CurrentMinTimeActive > 0)
                        cutscene.CurrentState.CurrentMinTimeActive -= elapsedGameTime;
                }

                // Countdowns run after the alpha change above, so a fade's last frame still
                // applies its step.
                if (cutscene.RemainingFadeOutTime > 0)
                    cutscene.RemainingFadeOutTime -= elapsedGameTime;
                if (cutscene.RemainingFadeOutToWhiteTime > 0)
                    cutscene.RemainingFadeOutToWhiteTime -= elapsedGameTime;
                if (cutscene.RemainingFadeInTime > 0 && cutscene.RemainingFadeOutTime <= 0)
                    cutscene.RemainingFadeInTime -= elapsedGameTime;
                if (cutscene.RemainingFadeInFromWhiteTime > 0 && cutscene.RemainingFadeOutToWhiteTime <= 0)
                    cutscene.RemainingFadeInFromWhiteTime -= elapsedGameTime;
            };

            // Checked before updating, so Finished is set on the call after the one on which
            // everything completed.
            if (playbackFinished(c, true))
            {
                c.Finished = true;
                return;
            }
            forAllCutscenesOfCurrentState(c, updateCutsceneDelegate);
        }

        public static void Draw(Cutscene cutscene, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Draw(cutscene, true, spriteBatch, gameTime);
        }

        /// <summary>
        /// End flushes whatever the caller's batch held, so the cutscene draws on top of it.
        /// </summary>
        public static void Draw(Cutscene cutscene, bool drawDialogue, SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Restarts the batch with non-premultiplied alpha, drawing in call order (everything is
            // at depth 0, which BackToFront would shuffle); the caller's batch is begun again with
            // default settings at the end.
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // Sorts the shared list by Level. List.Sort is not stable, so images of equal level
            // keep their earlier order by comparing their places before the sort.
            List<Image> drawOrder = new List<Image>(cutscene.Images);
            // Sorting reorders the shared list itself, so the new order persists into later frames
            // and applies to every cutscene that shares the list.
            cutscene.Images.Sort((i1, i2) => { if (i1 == null || i2 == null) return 0; if (i1.Level < i2.Level) return -1; else if (i1.Level == i2.Level) return drawOrder.IndexOf(i1).CompareTo(drawOrder.IndexOf(i2)); else return 1; });
            foreach (Image image in cutscene.Images)
            {
                if (!image.Visible)
                    continue;
                if (image.Tile)
                    drawTiledImage(spriteBatch, image);
                else
                    image.Sprite.Draw(spriteBatch, image.Position + image.Sprite.NewSourceOffset, 0f, image.Rotation, SpriteEffects.None);
            }

            // Both overlays are stretched over the whole viewport, black first, so a white fade
            // draws over a black one.
            int viewportWidth = ScreenManager.GraphicsDevice.Viewport.Width, viewportHeight = ScreenManager.GraphicsDevice.Viewport.Height;
            spriteBatch.Draw(cutscene.Black.Sprite.Texture, new Rectangle(0, 0, viewportWidth, viewportHeight), new Color(0f, 0f, 0f, cutscene.Black.Alpha));
            spriteBatch.Draw(cutscene.White.Sprite.Texture, new Rectangle(0, 0, viewportWidth, viewportHeight), new Color(255f, 255f, 255f, cutscene.White.Alpha));

            // Only the top of the shared stack, the most recently pushed dialogue, is drawn.
            if (cutscene.DialogueStack.Count > 0)
            {
                Dialogue dialogue = cutscene.DialogueStack.Peek();
                if (!dialogue.Finished)
                    DialogueEngine.Draw(dialogue, spriteBatch, gameTime);
            }

            spriteBatch.End();
            spriteBatch.Begin();
        }

        /// <summary>
        /// Covers the viewport with copies of the frame in rows, starting one frame above and left
        /// of the image's position so the wrapped offset from updateImage leaves no gap. For a
        /// 64-pixel frame at X 20, the columns start at -44, 20, 84 and so on past the viewport
        /// width. Frame dimensions must be positive for the loop to advance.
        /// </summary>
        private static void drawTiledImage(SpriteBatch spriteBatch, Image image)
        {
            Vector2 currDrawPos = new Vector2(-image.Sprite.FrameDimensions.X, -image.Sprite.FrameDimensions.Y) + image.Position;
            while (currDrawPos.Y <= spriteBatch.GraphicsDevice.Viewport.Height)
            {
                image.Sprite.Draw(spriteBatch, currDrawPos + image.Sprite.NewSourceOffset, 0f, image.Rotation, SpriteEffects.None);
                currDrawPos.X += image.Sprite.FrameDimensions.X;
                // A row wraps once X passes the right edge; the loop ends when a new row would
                // start below the bottom edge.
                if (currDrawPos.X > spriteBatch.GraphicsDevice.Viewport.Width)
                {
                    currDrawPos.X = -image.Sprite.FrameDimensions.X + image.Position.X;
                    currDrawPos.Y += image.Sprite.FrameDimensions.Y;
                }
            }
        }
    }
}
