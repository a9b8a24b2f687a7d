using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Shows the gear of a chest and moves it into the party's inventory.
    /// </summary>
    public class ChestScreen : GameScreen
    {
        private MapEntry<Chest> chestEntry;

        public ChestScreen(MapEntry<Chest> chestEntry)
        {
            this.chestEntry = chestEntry;
            IsPopup = true;
        }
    }
}
