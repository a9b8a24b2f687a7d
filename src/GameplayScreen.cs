using Microsoft.Xna.Framework;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// The screen of a running game: it holds the session, which it starts new or from a save.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        private GameStartDescription gameStartDescription;
        private SaveGameData saveGameData;
        private GameMode gameMode;

        public GameplayScreen(GameStartDescription gameStartDescription)
        {
            this.gameStartDescription = gameStartDescription;
        }

        public GameplayScreen(SaveGameData saveGameData, GameMode gameMode)
        {
            this.saveGameData = saveGameData;
            this.gameMode = gameMode;
        }
    }
}
