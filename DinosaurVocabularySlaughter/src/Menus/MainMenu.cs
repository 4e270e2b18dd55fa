/*
 * Builds the main menu of six options stacked 50 pixels apart and keeps the second option in step
 * with the trial state and the player's progress. That option reads Buy Game in trial mode and
 * Continue Game otherwise. Update rechecks this every frame, so the label and tag follow the trial
 * state if it changes while the menu is up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DinosaurVocabularySlaughter.Menus {
    public class MainMenu : Menu {
        public MainMenu() {
            float menuX = 420;
            float menuY = 300;

            this.Options.Add(new TextMenuOption("NewGame", new Vector2(menuX, menuY), "New Game"));
            this.Options.Add(new TextMenuOption(Guide.IsTrialMode ? "BuyGame" : "ContinueGame", new Vector2(menuX, menuY + 50), Guide.IsTrialMode ? "Buy Game" : "Continue Game"));
            this.Options.Add(new TextMenuOption("Options", new Vector2(menuX, menuY + 100), "Options"));
            this.Options.Add(new TextMenuOption("Highscores", new Vector2(menuX, menuY + 150), "High Scores"));
            this.Options.Add(new TextMenuOption("Credits", new Vector2(menuX, menuY + 200), "Credits"));
            this.Options.Add(new TextMenuOption("ExitGame", new Vector2(menuX, menuY + 250), "Exit Game"));

            this.selectedOption = this.Options[0];
        }

        /// <summary>
        /// Moves the selection to the second option when it can be selected, so returning players
        /// land on Continue or Buy.
        /// </summary>
        public override void Show() {
            base.Show();

            if(this.Options[1].Selectable) {
                this.selectedOption = this.Options[1];
            }
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);

            if(!Guide.IsTrialMode && Data.GameData.CurrentPlayer != null) {
                // Continue is selectable only once the current player's level is something other
                // than 0.
                this.Options[1].Selectable = Data.GameData.CurrentPlayer.CurrentLevel != 0;
            }

            if(Guide.IsTrialMode && this.Options[1].Tag == "ContinueGame") {
                this.Options[1].Tag = "BuyGame";
                ((TextMenuOption)this.Options[1]).Text = "Buy Game";
            } else if(!Guide.IsTrialMode && this.Options[1].Tag != "ContinueGame") {
                this.Options[1].Tag = "ContinueGame";
                ((TextMenuOption)this.Options[1]).Text = "Continue Game";
            }
        }
    }
}
