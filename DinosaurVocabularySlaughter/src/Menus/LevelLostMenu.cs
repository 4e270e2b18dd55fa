/*
 * Offers Restart Level or Return to Main Menu after a lost level. Show moves the selection back to
 * Restart Level every time the menu appears, so an earlier choice is not carried over.
 */
using Microsoft.Xna.Framework;

namespace DinosaurVocabularySlaughter.Menus {
    public class LevelLostMenu : Menu {
        public LevelLostMenu() {
            float menuX = 300;
            float menuY = 320;
            
            this.Options.Add(new TextMenuOption("RestartLevel", new Vector2(menuX, menuY), "Restart Level"));
            this.Options.Add(new TextMenuOption("ReturnMainMenu", new Vector2(menuX, menuY + 50), "Return to Main Menu"));

            this.selectedOption = this.Options[0];
        }

        public override void Show() {
            base.Show();

            this.selectedOption = this.Options[0];
        }
    }
}
