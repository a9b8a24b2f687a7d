#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Aphelion
{
    /// <summary>
    /// Plays sounds and music by cue name. A cue is the 16-bit PCM WAV file Content/Audio/<cueName>.wav
    /// next to the executable; a name with no file plays nothing. Music is one looping sound, with a
    /// stack to return to the music that played before.
    /// </summary>
    public static class AudioManager
    {
        static readonly Dictionary<string, SoundEffect> soundEffects = new Dictionary<string, SoundEffect>();
        static readonly Stack<KeyValuePair<string, SoundEffectInstance>> musicStack = new Stack<KeyValuePair<string, SoundEffectInstance>>();
        static SoundEffectInstance music;
        static string musicName;

        /// <summary>
        /// The folder of the WAV files.
        /// </summary>
        static readonly string audioDirectory = Path.Combine(AppContext.BaseDirectory, "Content", "Audio");

        /// <summary>
        /// Loads (once) the sound of a cue name, or gives null when it has no file.
        /// </summary>
        static SoundEffect GetSoundEffect(string cueName)
        {
            if (string.IsNullOrEmpty(cueName))
            {
                return null;
            }
            lock (soundEffects)
            {
                SoundEffect soundEffect;
                if (!soundEffects.TryGetValue(cueName, out soundEffect))
                {
                    string path = Path.Combine(audioDirectory, cueName + ".wav");
                    soundEffect = File.Exists(path) ? SoundEffect.FromFile(path) : null;
                    soundEffects[cueName] = soundEffect;
                }
                return soundEffect;
            }
        }

        public static void PlayCue(string cueName)
        {
            SoundEffect soundEffect = GetSoundEffect(cueName);
            if (soundEffect != null)
            {
                soundEffect.Play();
            }
        }

        /// <summary>
        /// A cue to play and stop by hand, or null when the name has no sound.
        /// </summary>
        public static Cue GetCue(string cueName)
        {
            SoundEffect soundEffect = GetSoundEffect(cueName);
            return soundEffect == null ? null : new Cue(soundEffect.CreateInstance());
        }

        /// <summary>
        /// Replaces the current music; the same music goes on playing.
        /// </summary>
        public static void PlayMusic(string cueName)
        {
            if (cueName == musicName && music != null)
            {
                return;
            }
            if (music != null)
            {
                music.Stop();
                music.Dispose();
            }
            music = null;
            musicName = cueName;
            SoundEffect soundEffect = GetSoundEffect(cueName);
            if (soundEffect != null)
            {
                music = soundEffect.CreateInstance();
                music.IsLooped = true;
                music.Play();
            }
        }

        /// <summary>
        /// Pauses the current music, remembers it for PopMusic and plays another.
        /// </summary>
        public static void PushMusic(string cueName)
        {
            if (music != null)
            {
                music.Pause();
            }
            musicStack.Push(new KeyValuePair<string, SoundEffectInstance>(musicName, music));
            music = null;
            PlayMusic(cueName);
        }

        /// <summary>
        /// Stops the current music and resumes the one paused by the last PushMusic.
        /// </summary>
        public static void PopMusic()
        {
            if (musicStack.Count == 0)
            {
                return;
            }
            if (music != null)
            {
                music.Stop();
                music.Dispose();
            }
            KeyValuePair<string, SoundEffectInstance> previous = musicStack.Pop();
            musicName = previous.Key;
            music = previous.Value;
            if (music != null)
            {
                music.Resume();
            }
        }
    }
}
