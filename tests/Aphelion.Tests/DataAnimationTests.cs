/*
 * Checks how AnimatingSprite steps its frames and how Character and Cutscene use sprites, all on
 * objects built in code. Sprite gives each test a fresh sprite with three animations, so no state
 * carries over between tests. Frames last 100 ms and UpdateAnimation takes seconds, so a call with
 * 0.1f is one step.
 */
using System;
using AphelionData;
using Xunit;

namespace Aphelion.Tests
{
    public class DataAnimationTests
    {
        /// <summary>
        /// South loops over frames 1 to 3; East (4 to 5) and Wave (6 to 7) play once.
        /// </summary>
        static AnimatingSprite Sprite() => new AnimatingSprite
        {
            Animations = { new Animation("South", 1, 3, 100, true), new Animation("East", 4, 5, 100, false), new Animation("Wave", 6, 7, 100, false) },
        };

        [Fact]
        public void LoopingAnimationWrapsToItsFirstFrame()
        {
            AnimatingSprite sprite = Sprite();
            sprite.PlayAnimation("South");
            // 0.25 s holds two whole 100 ms steps, 1 → 3; the next 0.1 s steps past 3 and wraps to
            // 1.
            sprite.UpdateAnimation(0.25f);
            Assert.Equal(3, sprite.CurrentFrame);
            sprite.UpdateAnimation(0.1f);
            Assert.Equal(1, sprite.CurrentFrame);
            Assert.False(sprite.IsPlaybackComplete);
        }

        [Fact]
        public void OneShotAnimationCompletesOnItsLastFrame()
        {
            AnimatingSprite sprite = Sprite();
            // Index 1 is East; one step reaches its last frame, 5, and only the next step marks
            // playback complete, with the frame left at 5.
            sprite.PlayAnimation(1);
            sprite.UpdateAnimation(0.1f);
            Assert.Equal(5, sprite.CurrentFrame);
            Assert.False(sprite.IsPlaybackComplete);
            sprite.UpdateAnimation(0.1f);
            Assert.True(sprite.IsPlaybackComplete);
            Assert.Equal(5, sprite.CurrentFrame);
        }

        [Fact]
        public void PlayingTheSameAnimationDoesNotRestartIt()
        {
            AnimatingSprite sprite = Sprite();
            sprite.PlayAnimation("South");
            sprite.UpdateAnimation(0.1f);
            // Playing the current animation again keeps frame 2; ResetAnimation is what returns to
            // the first frame.
            sprite.PlayAnimation("South");
            Assert.Equal(2, sprite.CurrentFrame);
            sprite.ResetAnimation();
            Assert.Equal(1, sprite.CurrentFrame);
        }

        [Fact]
        public void AdvanceToEndAndStop()
        {
            AnimatingSprite sprite = Sprite();
            sprite.PlayAnimation("East");
            sprite.AdvanceToEnd();
            Assert.Equal(5, sprite.CurrentFrame);
            Assert.True(sprite.IsPlaybackComplete);
            // After StopAnimation, playing East again starts over at frame 4, unlike the replay in
            // the test above.
            sprite.StopAnimation();
            sprite.PlayAnimation("East");
            Assert.Equal(4, sprite.CurrentFrame);
        }

        [Fact]
        public void CharacterPlaysItsDirectionWithDiagonalFallback()
        {
            Character c = new Character { MapSprite = Sprite() };
            c.CurrentMapSprite = c.MapSprite;
            // The sprite has no SouthEast animation, so the character plays East instead and stays
            // idle.
            c.Direction = Direction.SouthEast;
            c.ResetAnimation(false);
            Assert.Equal("East", c.CurrentMapSprite.CurrentAnimation.Name);
            Assert.Equal(Character.CharacterState.Idle, c.State);
        }

        [Fact]
        public void CustomAnimationEndsUnlessHeld()
        {
            Character c = new Character { MapSprite = Sprite() };
            c.CurrentMapSprite = c.MapSprite;
            // A custom animation named on the character replaces the direction one; 0.2 s runs
            // Wave to its last frame, 7.
            c.CurrentAnimationName = "Wave";
            c.ResetAnimation(false);
            Assert.Equal("Wave", c.CurrentAnimation.Name);
            c.CurrentMapSprite.UpdateAnimation(0.2f);
            c.HoldLastFrame = true;
            // With HoldLastFrame a reset keeps frame 7; without it the custom animation is dropped
            // and the sprite goes back to South.
            c.ResetAnimation(false);
            Assert.Equal(7, c.CurrentMapSprite.CurrentFrame);
            c.HoldLastFrame = false;
            c.ResetAnimation(false);
            Assert.Null(c.CurrentAnimation);
            Assert.Equal("South", c.CurrentMapSprite.CurrentAnimation.Name);
        }

        [Fact]
        public void CutsceneCloneHasItsOwnState()
        {
            Cutscene root = new Cutscene { Images = { new Image { Name = "Sky", Sprite = Sprite() } }, Dialogue = new Dialogue { DialogueList = { new DialogueEntry { Text = "Hi" } } } };
            Cutscene child = new Cutscene { Images = root.Images };
            root.States.Add(new State { Cutscenes = { child } });
            root.CurrentState = root.States[0];
            // The clone copies images and dialogue entries, so changes to them leave root alone,
            // and it points CurrentState at its own copy of the state; the child, which shared
            // root's Images list, shares the clone's list in the clone.
            Cutscene clone = (Cutscene)root.Clone();
            clone.Images[0].Visible = true;
            clone.Dialogue.DialogueList[0].CurrentMinTimeActive = 5;
            Assert.False(root.Images[0].Visible);
            Assert.Equal(0, root.Dialogue.DialogueList[0].CurrentMinTimeActive);
            Assert.Same(clone.States[0], clone.CurrentState);
            Assert.Same(clone.Images, clone.States[0].Cutscenes[0].Images);
        }
    }
}
