/*
 * Shows two volume sliders, a gamepad vibration toggle and a return option. The vibration label
 * stays blank until SetOptionValues runs. That method also copies the current player's volumes
 * into the sliders.
 */
using Microsoft.Xna.Framework;

namespace DinosaurVocabularySlaughter.Menus {
    public class OptionsMenu : Menu {
        public OptionsMenu() {
            float menuX = 300;
            float menuY = 350;

            // Both sliders share this slider position and start at 0.
            Vector2 sliderPosition = new Vector2(550, 42);

            this.Options.Add(new SliderMenuOption("FxVolume", new Vector2(menuX, menuY), "Fx Volume", sliderPosition, 0));
            this.Options.Add(new SliderMenuOption("MusicVolume", new Vector2(menuX, menuY + 50), "Music Volume", sliderPosition, 0));
            this.Options.Add(new TextMenuOption("GamepadVibration", new Vector2(menuX, menuY + 100), ""));
            this.Options.Add(new TextMenuOption("BackToMainMenu", new Vector2(menuX, menuY + 150), "Return to Main Menu"));

            this.selectedOption = this.Options[0];
        }

        public void SetOptionValues() {
            ((SliderMenuOption)this.Options[0]).SliderValue = Data.GameData.CurrentPlayer.FxVolume;
            ((SliderMenuOption)this.Options[1]).SliderValue = Data.GameData.CurrentPlayer.MusicVolume;
            if(Data.GameData.CurrentPlayer.GamepadVibration) {
                ((TextMenuOption)this.Options[2]).Text = "Gamepad Vibration On";
            } else {
                ((TextMenuOption)this.Options[2]).Text = "Gamepad Vibration Off";
            }
            // Also applies the stored volumes to the audio system; GameData.CurrentPlayer must be
            // set before this method is called.
            Data.GameData.CurrentPlayer.SetMasterVolumes();
        }
    }
}
