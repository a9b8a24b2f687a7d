/*
 * Shows a popup that lists the mods of the player's equipped weapon and previews each choice on a
 * cloned player. The constructor equips the clone with a copy of the weapon and builds one entry
 * per present mod, plus a None entry. When the selection moves by key, updateSelectedMod sets the
 * clone weapon's ActiveMod. Draw then compares the clone's statistics with the player's and marks
 * each stat that differs. Choosing an entry writes the ActiveMod to both weapons, raises handler
 * and closes the screen; cancelling copies the player's ActiveMod back onto the clone.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;

namespace Aphelion
{
    class ModScreen : MenuScreen
    {
        #region Textures
        Texture2D equipmentModTexture;
        
        Texture2D arrowTexture;
        #endregion
        /// <summary>
        /// Screen pixel positions for the background panel and the mod description box; the width
        /// and height bound the text passed to Fonts.DrawText.
        /// </summary>
        static readonly Vector2 equipmentModPosition = new Vector2(393, 190);
        static readonly Vector2 descriptionPosition = new Vector2(637, 242);
        static readonly int descriptionWidth = 516;
        static readonly int descriptionHeight = 79;
        Player player;
        /// <summary>
        /// Carries the previewed mod on its weapon, so its statistics can differ from player's
        /// while the user browses.
        /// </summary>
        Player clonedPlayer;
        /// <summary>
        /// Invoked once a mod or None is chosen, just before the screen exits.
        /// </summary>
        EventHandler<EventArgs> handler;
        public ModScreen(Player player, Player clonedPlayer, EventHandler<EventArgs> handler)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            IsPopup = true;
            this.player = player;
            this.clonedPlayer = clonedPlayer;
            this.handler = handler;

            // With no weapon the constructor stops here: no entries are added, not even None, and
            // the clone is left unchanged.
            Weapon weapon = player.GetEquippedWeapon();
            if(weapon == null)
            {
                return;
            }

            // The clone equips weapon.Clone() rather than the player's instance, and the preview
            // code below sets ActiveMod only on the clone's weapon.
            clonedPlayer.UnequipWeapon();
            clonedPlayer.Equip((Weapon)weapon.Clone());

            // Mod slots sit 30 pixels apart at y 244, 274 and 304, and a missing mod leaves its
            // slot empty instead of shifting later entries up. The entry text is the mod name,
            // which updateSelectedMod and Draw match against later.
            if(weapon.Mod1 != null)
            {
                // Create our menu entries.
                MenuEntry entry = new MenuEntry(string.Empty);
                entry.Text = weapon.Mod1.Name;
                entry.Description = "";

                entry.Font = Fonts.DescriptionFont;
                entry.Position = new Vector2(450, 244);

                entry.Selected += Mod1Selected;
                MenuEntries.Add(entry);
            }
            if(weapon.Mod2 != null)
            {
                // Create our menu entries.
                MenuEntry entry = new MenuEntry(string.Empty);
                entry.Text = weapon.Mod2.Name;
                entry.Description = "";

                entry.Font = Fonts.DescriptionFont;
                entry.Position = new Vector2(450, 274);

                entry.Selected += Mod2Selected;
                MenuEntries.Add(entry);
            }
            if(weapon.Mod3 != null)
            {
                // Create our menu entries.
                MenuEntry entry = new MenuEntry(string.Empty);
                entry.Text = weapon.Mod3.Name;
                entry.Description = "";

                entry.Font = Fonts.DescriptionFont;
                entry.Position = new Vector2(450, 304);

                entry.Selected += Mod3Selected;
                MenuEntries.Add(entry);
            }
            // None Entry. 
                MenuEntry None = new MenuEntry(string.Empty);
                None.Text = "None";
                None.Description = "";

                None.Font = Fonts.DescriptionFont;
                // None sits 40 pixels below the third slot, at y 344, whichever mods exist.
                None.Position = new Vector2(450, 344);
            
                None.Selected += NoneSelected;
                MenuEntries.Add(None);

                // Sets the clone's ActiveMod for the first selected entry, so the first Draw
                // already shows its stat preview.
                updateSelectedMod();
        }

        public override void LoadContent()
        {
            ContentManager content = Session.MenuContent;

            equipmentModTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\equipment_menu\equipment_mods", content));
            arrowTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\equipment_menu\stat_arrow", content));

            base.LoadContent();
        }

        public override void HandleInput()
        {

            // Cancel is checked before the base menu sees input. Returning here keeps the same
            // press from also moving or choosing an entry.
            if ((InputManager.IsActionTriggered(AphelionData.Action.Cancel) && Session.IsActive))
            {
                OnCancel();
                return;
            }
            // The preview is recomputed only when base.HandleInput moved the selection.
            int prevSelection = selectedEntry;
            base.HandleInput();
            if (prevSelection != selectedEntry)
                updateSelectedMod();
        }

        /// <summary>
        /// Restores the clone's ActiveMod from player's weapon so the previewed mod is thrown away.
        /// With no weapon there is no preview to restore.
        /// </summary>
        protected override void OnCancel()
        {
            Weapon weapon = clonedPlayer.GetEquippedWeapon();
            Weapon playerWeapon = player.GetEquippedWeapon();
            if (weapon != null)
                weapon.ActiveMod = playerWeapon.ActiveMod;
            base.OnCancel();
        }

        /// <summary>
        /// Maps the selected entry back to a mod number by comparing its text with each mod name in
        /// order: 1, 2, 3, and otherwise 0 for None. If two mods share a name, the lower number
        /// wins; for example, Mod1 and Mod3 with the same name yield 1.
        /// </summary>
        private void updateSelectedMod()
        {
            Weapon weapon = clonedPlayer.GetEquippedWeapon();
            if (weapon == null)
            {
                return;
            }

            if(weapon.Mod1 != null && SelectedMenuEntry.Text == weapon.Mod1.Name)
            {
                weapon.ActiveMod = 1;
                return;
            }
            if(weapon.Mod2 != null && SelectedMenuEntry.Text == weapon.Mod2.Name)
            {
                weapon.ActiveMod = 2;
                return;
            }
            if (weapon.Mod3 != null && SelectedMenuEntry.Text == weapon.Mod3.Name)
            {
                weapon.ActiveMod = 3;
                return;
            }

            weapon.ActiveMod = 0;
        }
        /// <summary>
        /// Commits mod 1 on both the player's and the clone's weapon so the two agree after the
        /// screen closes, then notifies handler and exits. Mod2Selected, Mod3Selected and
        /// NoneSelected do the same with 2, 3 and 0.
        /// </summary>
        void Mod1Selected(object sender, EventArgs e)
        {
            Weapon weapon = player.GetEquippedWeapon();
            if (weapon == null)
            {
                return;
            }
            Weapon weaponclone = clonedPlayer.GetEquippedWeapon();
            if (weaponclone == null)
            {
                return;
            }
            weapon.ActiveMod = 1;
            weaponclone.ActiveMod = 1;
            handler.Invoke(this, EventArgs.Empty);
            ExitScreen();
        }
        void Mod2Selected(object sender, EventArgs e)
        {
            Weapon weapon = player.GetEquippedWeapon();
            if (weapon == null)
            {
                return;
            }
            Weapon weaponclone = clonedPlayer.GetEquippedWeapon();
            if (weaponclone == null)
            {
                return;
            }
            weapon.ActiveMod = 2;
            weaponclone.ActiveMod = 2;
            handler.Invoke(this, EventArgs.Empty);
            ExitScreen();
        }
        void Mod3Selected(object sender, EventArgs e)
        {
            Weapon weapon = player.GetEquippedWeapon();
            if (weapon == null)
            {
                return;
            }
            Weapon weaponclone = clonedPlayer.GetEquippedWeapon();
            if (weaponclone == null)
            {
                return;
            }
            weapon.ActiveMod = 3;
            weaponclone.ActiveMod = 3;
            handler.Invoke(this, EventArgs.Empty);
            ExitScreen();
        }
        /// <summary>
        /// 0 is the value that updateSelectedMod also gives the None entry.
        /// </summary>
        void NoneSelected(object sender , EventArgs e)
        {
            Weapon weapon = player.GetEquippedWeapon();
            if (weapon == null)
            {
                return;
            }
            Weapon weaponclone = clonedPlayer.GetEquippedWeapon();
            if (weaponclone == null)
            {
                return;
            }
            weapon.ActiveMod = 0;
            weaponclone.ActiveMod = 0;
            handler.Invoke(this, EventArgs.Empty);
            ExitScreen();
        }
        /// <summary>
        /// A left click triggers an entry when the cursor lies strictly inside its
        /// MouseOverPosition and MouseOverSize rectangle, so points on the edge do not count. Every
        /// entry is tested, so overlapping rectangles would select more than one.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                Vector2 position = MenuEntries[i].MouseOverPosition;
                if (InputManager.IsMouseLeftButtonTriggered() && Session.ScreenManager.MouseCursor.MousePosition.X > position.X && Session.ScreenManager.MouseCursor.MousePosition.Y > position.Y
                    && Session.ScreenManager.MouseCursor.MousePosition.X < (position.X + MenuEntries[i].MouseOverSize.X) && Session.ScreenManager.MouseCursor.MousePosition.Y < (position.Y + MenuEntries[i].MouseOverSize.Y))
                {
                    MenuEntries[i].OnSelectEntry();
                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            spriteBatch.Draw(equipmentModTexture, equipmentModPosition, Color.White);
            // Without a weapon only the background is drawn; End is called before returning so
            // that the Begin above stays paired.
            Weapon weapon = player.GetEquippedWeapon();
            if (weapon == null)
            {
                spriteBatch.End();
                return;
            }
            // The description is taken from the player's weapon, matched by the selected entry's
            // text in the same order as updateSelectedMod. With None selected, modshowing stays
            // null and no description is drawn.
            Mod modshowing = null;
            if (weapon.Mod1 != null && SelectedMenuEntry.Text == weapon.Mod1.Name)
            {
                modshowing = weapon.Mod1;
            }
            else if (weapon.Mod2 != null && SelectedMenuEntry.Text == weapon.Mod2.Name)
            {
                modshowing = weapon.Mod2;
            }
            else if (weapon.Mod3 != null && SelectedMenuEntry.Text == weapon.Mod3.Name)
            {
                modshowing = weapon.Mod3;
            }
            // Loop through and draw each menu entry in turn.
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                MenuEntry entry = MenuEntries[i];

                // An entry is highlighted only when IsActive is true and its index equals
                // selectedEntry.
                bool isSelected = IsActive && (i == selectedEntry);
                entry.Draw(spriteBatch, isSelected, gameTime);
            }
            // Each stat where the clone differs from the player gets an arrow and the clone's
            // value at the matching EquipmentMenu position; equal stats draw nothing. The last
            // argument chooses green when the clone's value is higher and red when it is lower.
            StatisticsValue statsclone = clonedPlayer.CharacterStatistics;
            if(statsclone.Agility != player.CharacterStatistics.Agility)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.agiPosition + EquipmentMenu.arrowOffset, statsclone.Agility, (statsclone.Agility > player.CharacterStatistics.Agility)); 
            }
            if(statsclone.Armor != player.CharacterStatistics.Armor)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.armorPosition + EquipmentMenu.arrowOffset, statsclone.Armor, (statsclone.Armor > player.CharacterStatistics.Armor));
            }
            if(statsclone.Crit != player.CharacterStatistics.Crit)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.critPosition + EquipmentMenu.arrowOffset, statsclone.Crit, (statsclone.Crit > player.CharacterStatistics.Crit));
            }
            if(statsclone.Deflectors != player.CharacterStatistics.Deflectors)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.deflectPosition + EquipmentMenu.arrowOffset, statsclone.Deflectors, (statsclone.Deflectors > player.CharacterStatistics.Deflectors));
            }
            if(statsclone.Energy != player.CharacterStatistics.Energy)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.enPosition + EquipmentMenu.arrowOffset, statsclone.Energy, (statsclone.Energy > player.CharacterStatistics.Energy));
            }
            if(statsclone.Evasion != player.CharacterStatistics.Evasion)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.evasionPosition + EquipmentMenu.arrowOffset, statsclone.Evasion, (statsclone.Evasion > player.CharacterStatistics.Evasion));
            }
            if(statsclone.HealthPoints != player.CharacterStatistics.HealthPoints)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.hpPosition + EquipmentMenu.arrowOffset, statsclone.HealthPoints, (statsclone.HealthPoints > player.CharacterStatistics.HealthPoints)); 
            }
            if(statsclone.Intelligence != player.CharacterStatistics.Intelligence)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.intPosition + EquipmentMenu.arrowOffset, statsclone.Intelligence, (statsclone.Intelligence > player.CharacterStatistics.Intelligence));
            }
            if(statsclone.Shield != player.CharacterStatistics.Shield)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.shPosition + EquipmentMenu.arrowOffset, statsclone.Shield, (statsclone.Shield > player.CharacterStatistics.Shield));
            }
            if(statsclone.Strength != player.CharacterStatistics.Strength)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.strPosition + EquipmentMenu.arrowOffset, statsclone.Strength, (statsclone.Strength > player.CharacterStatistics.Strength));
            }
            if(statsclone.Initiative != player.CharacterStatistics.Initiative)
            {
                DrawStatChanges(spriteBatch, EquipmentMenu.initPosition + EquipmentMenu.arrowOffset, statsclone.Initiative, (statsclone.Initiative > player.CharacterStatistics.Initiative));
            }

            if(modshowing != null)
            {
                Fonts.DrawText(modshowing.Description, spriteBatch, Fonts.DescriptionFont, Color.White, descriptionPosition, descriptionWidth, descriptionHeight);
            }
            spriteBatch.End();

        }

        /// <summary>
        /// Draws the arrow 4 pixels below pos and the value 3 pixels to the right of the arrow's
        /// width. The value goes through Math.Round, which rounds halves to even: 12.6 shows 13,
        /// and 12.5 shows 12.
        /// </summary>
        private void DrawStatChanges(SpriteBatch spriteBatch, Vector2 pos, float newValue, bool newValueIsGreater)
        {
            spriteBatch.Draw(arrowTexture, pos + new Vector2(0f, 4f), Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(newValue).ToString(), pos + new Vector2(arrowTexture.Width + 3, 0f), newValueIsGreater ? EquipmentMenu.GreenValue : EquipmentMenu.RedValue);
        }
    }
}
