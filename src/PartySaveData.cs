#region Using Statements
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

using AphelionData;
#endregion

namespace Aphelion
{
    public class PartySaveData
    {
        #region Fields

        /// <summary>
        /// The Xml serializer needs these lists to be public and initialized, so an empty save
        /// still writes empty lists instead of nulls.
        /// </summary>
        public List<PlayerSaveData> activePlayers = new List<PlayerSaveData>();
        public List<PlayerSaveData> inactivePlayers = new List<PlayerSaveData>();
        public List<PlayerSaveData> playersNotInParty = new List<PlayerSaveData>();
        public List<ItemSaveData> inventory = new List<ItemSaveData>();

        public int partyGold;
        public int breakValue;

        public List<string> monsterKillNames = new List<string>();
        public List<int> monsterKillCounts = new List<int>();

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new instance of a PartySaveData.
        /// </summary>
        public PartySaveData()
        {
        }


        /// <summary>
        /// Constructs a new instance of a PartySaveData from a party.
        /// </summary>
        public PartySaveData(Party party, List<string> playersKeptInParty, bool removeKeyItems) : this()
        {

            // make sure that we were actually given a proper Party object
            if (party == null)
                throw new ArgumentNullException("party");

            // With no kept list, the party layout is saved exactly as it stands.
            if (playersKeptInParty == null || playersKeptInParty.Count == 0)
            {
                foreach (Player player in party.ActivePlayers)
                    this.activePlayers.Add(new PlayerSaveData(player));

                foreach (Player player in party.InactivePlayers)
                    this.inactivePlayers.Add(new PlayerSaveData(player));

                foreach (Player player in party.PlayersNotInParty)
                    this.playersNotInParty.Add(new PlayerSaveData(player));
            }
            else
            {
                Player keptPlayer;
                foreach (string playerName in playersKeptInParty)
                {
                    // check to see if we already have a copy in the game session
                    keptPlayer = party.AllPlayersFind((Player p) =>
                    {
                        { return p.Name == playerName; }
                    });

                    // A kept name is looked up first among the loaded characters and then among
                    // those outside the party, and is only loaded fresh if both searches find
                    // nothing.
                    if (keptPlayer == null) // check to see if they're in the players not in party
                        keptPlayer = XboxListHelper<Player>.Find(party.PlayersNotInParty, (Player p) =>
                        {
                            { return p.Name == playerName; }
                        });

                    // the player hasn't been loaded into the game session, so load a new copy instead
                    if (keptPlayer == null)
                    {
                        // The loaded asset is cloned so that changes to this character do not
                        // alter the shared copy cached by the content manager.
                        keptPlayer = Session.SessionContent.Load<Player>(Path.Combine("Characters\\Player\\", playerName)).Clone() as Player;
                        // The asset name is set by hand so that later matching by assetName can
                        // find this copy.
                        keptPlayer.AssetName = Path.Combine("Characters\\Player", playerName);
                        keptPlayer.LoadMapContent(Session.SessionContent);
                    }

                    // The first three kept players become active and any more go to reserve, in
                    // the order of playersKeptInParty; for example, five names give three active
                    // and two inactive.
                    if (this.activePlayers.Count < Party.MaxActiveMembers)
                        this.activePlayers.Add(new PlayerSaveData(keptPlayer)); // add them as an active player
                    else
                        this.inactivePlayers.Add(new PlayerSaveData(keptPlayer)); // add them as an inactive player
                }

                // iterate over all of the players not in the party (since they always exist), but
                // those kept, who are saved in the party above
                foreach (Player player in party.PlayersNotInParty)
                    if (!playersKeptInParty.Contains(player.Name))
                        this.playersNotInParty.Add(new PlayerSaveData(player));

                // iterate over the active and inactive players now
                // if the player is in the activePlayers or the inactivePlayers list and
                // not in the playersKeptInParty list, add player to the playersNotInParty list
                foreach (Player player in party.ActivePlayers)
                    if (XboxListHelper<PlayerSaveData>.Find(this.activePlayers, (PlayerSaveData p) =>
                    {
                        { return p.assetName == player.AssetName; }
                    }) == null &&
                        XboxListHelper<PlayerSaveData>.Find(this.inactivePlayers, (PlayerSaveData p) =>
                        {
                            { return p.assetName == player.AssetName; }
                        }) == null)
                        this.playersNotInParty.Add(new PlayerSaveData(player));

                // Party members missing from the kept list are moved outside the party rather than
                // dropped, so no character is lost from the save; matching is by asset name
                // because that is the identity stored in PlayerSaveData.
                foreach (Player player in party.InactivePlayers)
                    if (XboxListHelper<PlayerSaveData>.Find(this.activePlayers, (PlayerSaveData p) =>
                    {
                        { return p.assetName == player.AssetName; }
                    }) == null &&
                        XboxListHelper<PlayerSaveData>.Find(this.inactivePlayers, (PlayerSaveData p) =>
                        {
                            { return p.assetName == player.AssetName; }
                        }) == null)
                        this.playersNotInParty.Add(new PlayerSaveData(player));
            }

            foreach (ContentEntry<Gear> entry in party.Inventory)
            {
                // Items are dropped only when removeKeyItems is set and the item is treated as a
                // key item, meaning its gold value is zero or less and it is not a crafting
                // material.
                if (removeKeyItems == false ||
                    (entry.Content.GoldValue == 0 && entry.Content is CraftingMaterial) || // Keep crafting materials
                    entry.Content.GoldValue > 0) // Keep non-key items (assuming the content has a Gold Value greater than 0, assume it's not a key item)
                {
                    this.inventory.Add(new ItemSaveData(entry.ContentName, entry.Count));
                }
            }

            this.partyGold = party.PartyCredits;
            this.breakValue = party.BreakValue;

            // Names and counts are stored as two parallel lists with matching indices, because the
            // kill dictionary is not serialized directly; the order follows the dictionary's
            // enumeration.
            foreach (string monsterKillName in party.MonsterKills.Keys)
            {
                this.monsterKillNames.Add(monsterKillName);
                this.monsterKillCounts.Add(party.MonsterKills[monsterKillName]);
            }
        }
        #endregion
    }
}
