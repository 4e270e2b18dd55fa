/*
 * Builds the high score screen: a score table at (125, 160) and a Return to Main Menu option,
 * which starts selected.
 */
using Microsoft.Xna.Framework;

using DinosaurVocabularySlaughter.Data;

namespace DinosaurVocabularySlaughter.Menus {
    public class HighscoresMenu : Menu {
        public HighscoresMenu() {
            this.Options.Add(new HighscoresMenuOption("Highscores", new Vector2(125, 160)));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(300, 560), "Return to Main Menu"));

            this.selectedOption = this.Options[1];
        }
    }
}
