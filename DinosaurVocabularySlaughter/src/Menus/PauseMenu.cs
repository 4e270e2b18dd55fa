/*
 * Pause screen with Continue and Return to Main Menu options. In trial mode a Buy Game option
 * comes first and pushes the other two down 50 pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DinosaurVocabularySlaughter.Menus {
    public class PauseMenu : Menu {
        public PauseMenu() {
            float menuX = 300;
            float menuY = 320;

            if(Guide.IsTrialMode) {
                this.Options.Add(new TextMenuOption("BuyGame", new Vector2(menuX, menuY), "Buy Game"));
                menuY += 50;
            }

            this.Options.Add(new TextMenuOption("ReturnFromPause", new Vector2(menuX, menuY), "Continue"));

            menuY += 50;

            this.Options.Add(new TextMenuOption("ReturnMainMenu", new Vector2(menuX, menuY), "Return to Main Menu"));

            this.selectedOption = this.Options[0];
        }

        public override void Show() {
            base.Show();

            this.selectedOption = this.Options[0];
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            // Runs once, after the trial ends: while three options exist, Buy Game is removed and
            // the rest move up 50 pixels. If Buy Game was selected, IndexOf returns -1 and
            // SelectNextOption lands on index 0, which is now Continue.
            if(!Guide.IsTrialMode && this.Options.Count == 3) {
                this.Options.RemoveAt(0);
                foreach(MenuOption option in this.Options) {
                    option.Position = new Vector2(option.Position.X, option.Position.Y - 50);
                }
                this.SelectNextOption();
            }
        }
    }
}
