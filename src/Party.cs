using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// The players of a session, in three groups: the active party that fights, the inactive
    /// members in reserve, and the players known but outside the party. Also holds the inventory,
    /// the credits, the break gauge and the monster kill counts.
    /// </summary>
    public class Party
    {
        /// <summary>
        /// Members shown in the menus, active and inactive together.
        /// </summary>
        public const int MaxMembers = 5;
        /// <summary>
        /// Members that fight; PartySaveData and DialogueEngine fill the active party up to three.
        /// </summary>
        public const int MaxActiveMembers = 3;

        private ContentManager content;
        private List<Player> activePlayers = new List<Player>();
        private List<Player> inactivePlayers = new List<Player>();
        private List<Player> playersNotInParty = new List<Player>();
        private List<ContentEntry<Gear>> inventory = new List<ContentEntry<Gear>>();
        private Dictionary<string, int> monsterKills = new Dictionary<string, int>();

        public int PartyCredits { get; set; }
        public int BreakValue { get; set; }
        public Dictionary<string, int> MonsterKills { get { return monsterKills; } }
        public List<Player> ActivePlayers { get { return activePlayers; } }
        public List<Player> InactivePlayers { get { return inactivePlayers; } }
        public List<Player> PlayersNotInParty { get { return playersNotInParty; } }
        public List<ContentEntry<Gear>> Inventory { get { return inventory; } }

        /// <summary>
        /// The active players followed by the inactive ones.
        /// </summary>
        public List<Player> AllPlayers
        {
            get
            {
                List<Player> players = new List<Player>(activePlayers);
                players.AddRange(inactivePlayers);
                return players;
            }
        }

        public int AllPlayersCount
        {
            get { return activePlayers.Count + inactivePlayers.Count; }
        }

        /// <summary>
        /// Creates the party of a new game from the players the description names.
        /// </summary>
        public Party(GameStartDescription gameStartDescription, ContentManager contentManager)
        {
            content = contentManager;
            foreach (string playerName in gameStartDescription.PlayerContentNames)
                JoinParty(LoadPlayer(Path.Combine(@"Characters\Player", playerName)));
        }

        /// <summary>
        /// Restores a saved party: its players with their progress, the inventory, credits,
        /// break value and kill counts.
        /// </summary>
        public Party(PartySaveData partyData, ContentManager contentManager)
        {
            content = contentManager;
            activePlayers = partyData.activePlayers.ConvertAll(RestorePlayer);
            inactivePlayers = partyData.inactivePlayers.ConvertAll(RestorePlayer);
            playersNotInParty = partyData.playersNotInParty.ConvertAll(RestorePlayer);
            GiveSkillTreeBoosts();
            foreach (ItemSaveData item in partyData.inventory)
                AddToInventory(LoadGear(item.ContentName), item.Count);
            PartyCredits = partyData.partyGold;
            BreakValue = partyData.breakValue;
            for (int i = 0; i < partyData.monsterKillNames.Count; i++)
                monsterKills[partyData.monsterKillNames[i]] = partyData.monsterKillCounts[i];
        }

        /// <summary>
        /// Adds up the party-wide statistics boosts of every member's skill tree and gives the
        /// total to every member (leaving the abilities menu, restoring a saved party). Both
        /// active and inactive members contribute, so benched characters' skill trees still boost
        /// the party; the total is assigned rather than added, so doing this again never stacks
        /// boosts.
        /// </summary>
        public void GiveSkillTreeBoosts()
        {
            StatisticsValue groupIncrease = new StatisticsValue();
            foreach (Player player in AllPlayers)
                groupIncrease += player.CharacterSkillTree.StatisticsImprovePercentParty;
            foreach (Player player in AllPlayers)
                player.CharacterStatisticsGroupIncreasePercent = groupIncrease;
        }

        /// <summary>
        /// Loads a copy of a player asset with its map content and its own combat content manager.
        /// </summary>
        private Player LoadPlayer(string assetName)
        {
            Player player = content.Load<Player>(assetName).Clone() as Player;
            player.AssetName = assetName;
            player.LoadContent(content);
            player.LoadMapContent(content);
            return player;
        }

        private Player RestorePlayer(PlayerSaveData data)
        {
            Player player = LoadPlayer(data.assetName);
            player.CharacterLevel = data.characterLevel;
            player.Experience = data.experience;
            player.StatisticsModifiers = data.statisticsModifiers;
            player.EquippedEquipment.Clear();
            foreach (string gearName in data.equipment)
            {
                Equipment equipment = LoadGear(GearContentName(gearName)).Clone() as Equipment;
                if (equipment is Weapon)
                    ((Weapon)equipment).ActiveMod = data.activeMod;
                player.Equip(equipment);
            }
            for (int i = 0; i < data.activatedEntries.Count && i < player.CharacterSkillTree.SkillTiers.Count; i++)
                player.CharacterSkillTree.SkillTiers[i].ActivateAdditionalEntries(data.activatedEntries[i]);
            player.CombatContent = new ContentManager(content.ServiceProvider, content.RootDirectory);
            return player;
        }

        private Gear LoadGear(string contentName)
        {
            Gear gear = content.Load<Gear>(Path.Combine("Gear", contentName));
            gear.AssetName = Path.Combine("Gear", contentName);
            gear.LoadContent(content);
            gear.LoadMapContent(content);
            return gear;
        }

        /// <summary>
        /// The name of a gear asset below the Gear folder, as inventory entries and crafting
        /// recipes name it: "Gear\Weapons\Sword" gives "Weapons\Sword".
        /// </summary>
        private static string GearContentName(string assetName)
        {
            string name = assetName.Replace('/', '\\');
            return name.StartsWith(@"Gear\", StringComparison.OrdinalIgnoreCase) ? name.Substring(5) : name;
        }

        public Player AllPlayersGet(int index)
        {
            return index < activePlayers.Count ? activePlayers[index] : inactivePlayers[index - activePlayers.Count];
        }

        /// <summary>
        /// Puts a player at a position of AllPlayers, so a swap moves players between the active
        /// and inactive groups.
        /// </summary>
        public void AllPlayersPut(int index, Player player)
        {
            if (index < activePlayers.Count)
                activePlayers[index] = player;
            else
                inactivePlayers[index - activePlayers.Count] = player;
        }

        public Player AllPlayersFind(Predicate<Player> match)
        {
            Player player = activePlayers.Find(match);
            return player != null ? player : inactivePlayers.Find(match);
        }

        /// <summary>
        /// Adds a player to the active party, or to the reserve once the active party is full.
        /// </summary>
        public void JoinParty(Player player)
        {
            playersNotInParty.RemoveAll(p => p.Name == player.Name);
            if (player.CombatContent == null)
                player.CombatContent = new ContentManager(content.ServiceProvider, content.RootDirectory);
            if (activePlayers.Count < MaxActiveMembers)
                activePlayers.Add(player);
            else
                inactivePlayers.Add(player);
        }

        /// <summary>
        /// Gives the experience to every active player and returns those who gained a level.
        /// </summary>
        public List<Player> GiveExperience(int experience)
        {
            return activePlayers.FindAll(player => player.GainExperience(experience));
        }

        public ContentEntry<Gear> InventoryFind(Predicate<ContentEntry<Gear>> match)
        {
            return inventory.Find(match);
        }

        public List<ContentEntry<Gear>> InventoryFindAll(Predicate<ContentEntry<Gear>> match)
        {
            return inventory.FindAll(match);
        }

        public bool InventoryContains(string gearName)
        {
            return inventory.Exists(entry => entry.Content != null && entry.Content.Name.Equals(gearName, StringComparison.OrdinalIgnoreCase));
        }

        public void AddToInventory(Gear gear, int count)
        {
            string contentName = GearContentName(gear.AssetName);
            ContentEntry<Gear> entry = inventory.Find(e => e.ContentName == contentName);
            if (entry != null)
                entry.Count += count;
            else
                inventory.Add(new ContentEntry<Gear> { ContentName = contentName, Content = gear, Count = count });
        }

        public void RemoveFromInventory(Gear gear, int count)
        {
            RemoveFromInventory(GearContentName(gear.AssetName), count);
        }

        /// <summary>
        /// Takes count of the named gear; an entry that reaches zero leaves the inventory.
        /// </summary>
        public void RemoveFromInventory(string gearName, int count)
        {
            ContentEntry<Gear> entry = inventory.Find(e => e.ContentName == GearContentName(gearName));
            if (entry == null)
                return;
            entry.Count -= count;
            if (entry.Count <= 0)
                inventory.Remove(entry);
        }

        /// <summary>
        /// A crafting recipe's required property is held when it is empty or when the party
        /// carries gear of that name.
        /// </summary>
        public bool PartyHasProperty(string property)
        {
            return string.IsNullOrEmpty(property) || InventoryContains(property);
        }
    }
}
