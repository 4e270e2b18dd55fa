/*
 * Base for all menus: an ordered list of options and the one currently selected. Draw and Update
 * pass the selected option to every option so each one can tell whether it is highlighted. The
 * selection moves down or up with wrap-around and skips options whose Selectable is false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GameGlobals;

namespace DinosaurVocabularySlaughter.Menus {
    public class Menu {
        protected MenuOption selectedOption;
        private List<MenuOption> options;

        public MenuOption SelectedOption { get { return selectedOption; } }
        public List<MenuOption> Options { get { return options; } set { options = value; } }

        public Menu() {
            this.Options = new List<MenuOption>();
        }

        public void Draw(SpriteBatch spriteBatch) {
            foreach(MenuOption option in this.Options) {
                option.Draw(spriteBatch, this.selectedOption);
            }
        }

        public virtual void Update(GameTime gameTime) {
            foreach(MenuOption option in this.Options) {
                option.Update(gameTime, this.selectedOption);
            }
        }

        public void SelectNextOption() {
            // If selectedOption is not in the list, IndexOf gives -1, so the next option is index
            // 0.
            int index = this.Options.IndexOf(this.selectedOption);

            index = index < this.Options.Count - 1 ? index + 1 : 0;
            this.selectedOption = this.Options[index];
            if(!this.selectedOption.Selectable) {
                this.SelectNextOption();
            } else {
                // The change sound plays once, only after a selectable option is reached.
                Globals.Instance.PlayFX("MenuChange", 0.3f);
            }
        }

        public void SelectPreviousOption() {
            // An index of -1 here wraps to the last option.
            int index = this.Options.IndexOf(this.selectedOption);

            index = index > 0 ? index - 1 : this.Options.Count - 1;
            this.selectedOption = this.Options[index];
            if(!this.selectedOption.Selectable) {
                this.SelectPreviousOption();
            } else {
                Globals.Instance.PlayFX("MenuChange", 0.3f);
            }
        }

        /// <summary>
        /// Hook that subclasses override to reset their selection when the menu is displayed.
        /// </summary>
        public virtual void Show() {
        }
    }
}
