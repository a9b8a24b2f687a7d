#region Using Statements
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Content;
#endregion

namespace AphelionData
{
    /// <summary>
    /// Finds the version of an asset built for the current culture, such as "Textures\Menus\menu.de-DE".
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Returns the name of the localized asset if the content holds one, else the asset name as it is.
        /// </summary>
        public static string GetLocalizedAssetName(string assetName, ContentManager contentManager)
        {
            string localizedName = assetName + "." + CultureInfo.CurrentCulture.Name;
            string path = Path.Combine(contentManager.RootDirectory, localizedName.Replace('\\', Path.DirectorySeparatorChar) + ".xnb");
            return File.Exists(path) ? localizedName : assetName;
        }
    }
}
