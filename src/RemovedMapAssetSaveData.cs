namespace Aphelion
{
    /// <summary>
    /// An NPC, dialogue event or cutscene event removed from a map, by map and content name.
    /// </summary>
    public class RemovedMapAssetSaveData
    {
        public string MapContentName { get; set; }
        public string ContentName { get; set; }

        public RemovedMapAssetSaveData()
        {
        }

        public RemovedMapAssetSaveData(string mapContentName, string contentName)
        {
            MapContentName = mapContentName;
            ContentName = contentName;
        }
    }
}
