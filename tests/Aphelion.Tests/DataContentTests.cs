/*
 * Loads built XML assets through a ContentManager rooted at Content, which draws on the game
 * fixture's services. One field is checked per asset type: maps, characters, gear, crafting,
 * skills, chests, doors, cutscenes, dialogues and game modes. Asset names are relative paths with
 * backslashes and no extension.
 */
using AphelionData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// One XML asset of each kind, as the content pipeline built it, loaded back by the game's
    /// content manager.
    /// </summary>
    [Collection("Game")]
    public class DataContentTests
    {
        readonly ContentManager content;

        public DataContentTests(GameFixture game)
        {
            // Each instance gets its own manager, so no asset stays cached from one test to the
            // next.
            content = new ContentManager(game.Game.Services, "Content");
        }

        [Fact]
        public void BuiltAssetsLoadBack()
        {
            Map town = content.Load<Map>(@"Maps\Town");
            Assert.Equal(new Point(44, 28), town.MapDimensions);
            // The corner tile of the built town map is blocked.
            Assert.True(town.IsBlocked(0, 0));
            Assert.Equal("ToForest", town.Portals[0].Name);
            Assert.Equal("Town", content.Load<GameStartDescription>("MainGameDescription").MapContentName);
            Assert.Equal("Savion", content.Load<Player>(@"Characters\Player\Savion").Name);
            Assert.Equal("Guard", content.Load<Npc>(@"Characters\Npcs\Guard").Name);
            Assert.Equal("Drone", content.Load<Monster>(@"Characters\Monsters\Drone").Name);
            Assert.Equal(Armor.ArmorSlot.Armor, content.Load<Armor>(@"Gear\Armor\Vest").Slot);
            Assert.Equal("Stock", content.Load<Weapon>(@"Gear\Weapons\Rifle").Mod2.Name);
            // Loading through the Gear base type still gives the derived CraftingMaterial.
            Assert.IsType<CraftingMaterial>(content.Load<Gear>(@"Gear\Items\CraftingMaterials\Scrap"));
            Assert.Equal(@"Weapons\Rifle", content.Load<CraftingItem>(@"Crafting\Rifle").ItemName);
            Assert.Equal("Mend", content.Load<Skill>(@"Skills\Mend").Name);
            Assert.NotEmpty(content.Load<Chest>(@"Maps\Chests\SupplyChest").Entries);
            Assert.Equal("Forest Key", content.Load<Door>(@"Maps\Doors\ForestGate").RequiredItem);
            Assert.Equal("Background", content.Load<Cutscene>(@"Cutscenes\TitlescreenBackground").Images[0].Name);
            Assert.NotEmpty(content.Load<Dialogue>(@"Dialogues\ForestAmbush").DialogueList);
            Assert.Equal(2, content.Load<GameMode>(@"GameModes\Galaxy").ExpModifier);
        }
    }
}
