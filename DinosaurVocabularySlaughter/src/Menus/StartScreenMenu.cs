/*
 * Title screen menu holding only the Press "Start" prompt, so moving the selection wraps back to
 * that same option.
 */
using Microsoft.Xna.Framework;

namespace DinosaurVocabularySlaughter.Menus {
    public class StartScreenMenu : Menu {
        public StartScreenMenu() {
            float menuX = 410;
            float menuY = 500;

            this.Options.Add(new TextMenuOption("PressStart", new Vector2(menuX, menuY), "Press \"Start\""));

            this.selectedOption = this.Options[0];
        }
    }
}
