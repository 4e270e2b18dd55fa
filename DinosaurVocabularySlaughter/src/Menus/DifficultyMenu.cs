/*
 * Lists the Easy, Normal and Hard difficulty choices and a return option, stacked 50 pixels apart
 * from (400, 350), with Easy selected first. Each option's tag names the choice it stands for.
 */
using Microsoft.Xna.Framework;

namespace DinosaurVocabularySlaughter.Menus {
    public class DifficultyMenu : Menu {
        public DifficultyMenu() {
            float menuX = 400;
            float menuY = 350;

            this.Options.Add(new TextMenuOption("EasyDifficulty", new Vector2(menuX, menuY), "Easy Mode"));
            this.Options.Add(new TextMenuOption("NormalDifficulty", new Vector2(menuX, menuY + 50), "Normal Mode"));
            this.Options.Add(new TextMenuOption("HardDifficulty", new Vector2(menuX, menuY + 100), "Hard Mode"));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(menuX, menuY + 150), "Return to Main Menu"));

            this.selectedOption = this.Options[0];
        }
    }
}
