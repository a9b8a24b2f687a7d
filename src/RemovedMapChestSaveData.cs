using Microsoft.Xna.Framework;

namespace Aphelion
{
    /// <summary>
    /// A chest taken from a map, so ModifyMap keeps it removed on later visits and after loading.
    /// </summary>
    public class RemovedMapChestSaveData
    {
        public string MapContentName { get; set; }
        public Point MapPosition { get; set; }
        public string ContentName { get; set; }

        public RemovedMapChestSaveData()
        {
        }

        public RemovedMapChestSaveData(string mapContentName, Point mapPosition, string contentName)
        {
            MapContentName = mapContentName;
            MapPosition = mapPosition;
            ContentName = contentName;
        }
    }
}
