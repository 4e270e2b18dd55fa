/*
 * Builds the credits screen: a credits display plus a Return to Main Menu option, with the
 * selection starting on the return option.
 */
using Microsoft.Xna.Framework;

namespace DinosaurVocabularySlaughter.Menus {
    public class CreditsMenu : Menu {
        public CreditsMenu() {
            this.Options.Add(new CreditsMenuOption("Credits", new Vector2(300, 460)));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(300, 560), "Return to Main Menu"));

            this.selectedOption = this.Options[1];
        }
    }
}
