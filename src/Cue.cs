#region Using Statements
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Aphelion
{
    /// <summary>
    /// A playing sound handed out by AudioManager.GetCue, in place of XNA's Cue (MonoGame's Cue only
    /// comes from an XACT sound bank).
    /// </summary>
    public class Cue
    {
        readonly SoundEffectInstance instance;

        public Cue(SoundEffectInstance instance)
        {
            this.instance = instance;
        }

        public bool IsPlaying
        {
            get { return instance.State == SoundState.Playing; }
        }

        public void Play()
        {
            instance.Play();
        }

        public void Stop(AudioStopOptions options)
        {
            instance.Stop(options == AudioStopOptions.Immediate);
        }
    }
}
