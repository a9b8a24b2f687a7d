#region Using Statements
using System;
using Microsoft.Xna.Framework.Storage;
#endregion

// Stands in for Microsoft.Xna.Framework.GamerServices of XNA, which MonoGame lacks: one local profile is
// always signed in, no guide is ever shown, and the XNA 3.x storage selector hands over to the Storage
// stand-in.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Gives the signed-in profiles.
    /// </summary>
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    /// <summary>
    /// The signed-in profiles: the one local profile.
    /// </summary>
    public sealed class SignedInGamerCollection
    {
        public int Count
        {
            get { return 1; }
        }
    }

    /// <summary>
    /// The system guide, which never shows.
    /// </summary>
    public static class Guide
    {
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// The profile is always signed in, so there is nothing to show.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return StorageDevice.BeginShowSelector(callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return StorageDevice.EndShowSelector(result);
        }
    }
}
