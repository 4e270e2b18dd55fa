/*
 * Holds one player's profile (name, difficulty, level, score, audio volumes and vibration setting)
 * and writes it to or reads it from the attributes of a single XML node. SaveTo and CreateFrom use
 * the same attribute names and formats, so a node written by one can be read back by the other.
 * PointsToAdd is not set by the constructor and is neither saved nor read, so it is 0 after
 * loading. SetMasterVolumes pushes stored volumes into the XNA media player and sound effect
 * mixer.
 */
using System;
using System.Linq;
using System.Xml;

using GameGlobals;

namespace DinosaurVocabularySlaughter.Data {
    public class Player {
        private string name;
        private Difficulty currentDifficulty;
        private int currentLevel;
        private long currentPoints;
        private long pointsToAdd;
        private float fxVolume;
        private float musicVolume;
        private bool gamepadVibration;
        
        public string Name { get { return name; } set { name = value; } }
        public Difficulty CurrentDifficulty { get { return currentDifficulty; } set { currentDifficulty = value; } }
        public int CurrentLevel { get { return currentLevel; } set { currentLevel = value; } }
        public long CurrentPoints { get { return currentPoints; } set { currentPoints = value; } }
        public long PointsToAdd { get { return pointsToAdd; } set { pointsToAdd = value; } }
        public float FxVolume { get { return fxVolume; } set { fxVolume = value; } }
        public float MusicVolume { get { return musicVolume; } set { musicVolume = value; } }
        public bool GamepadVibration { get { return gamepadVibration; } set { gamepadVibration = value; } }
        
        public Player(string name, Difficulty currentDifficulty, int currentLevel, long currentPoints, float fxVolume, float musicVolume, bool gamepadVibration) {
            this.Name = name;
            this.CurrentDifficulty = currentDifficulty;
            this.CurrentLevel = currentLevel;
            this.CurrentPoints = currentPoints;
            this.FxVolume = fxVolume;
            this.MusicVolume = musicVolume;
            this.GamepadVibration = gamepadVibration;
        }

        /// <summary>
        /// Clears only level and points; name, difficulty and audio settings are kept.
        /// </summary>
        public void ResetProgress() {
            this.CurrentLevel = 0;
            this.CurrentPoints = 0;
        }
        
        /// <summary>
        /// Reads the volumes from GameData.CurrentPlayer rather than from this instance, so it
        /// applies this object's settings only when it is the current player.
        /// </summary>
        public void SetMasterVolumes() {
            Microsoft.Xna.Framework.Media.MediaPlayer.Volume = GameData.CurrentPlayer.MusicVolume;
            Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume = GameData.CurrentPlayer.FxVolume;
        }

        /// <summary>
        /// Difficulty is parsed ignoring case, and the volumes use the invariant culture, so a
        /// value saved as "0.5" parses the same on any locale. Convert.ToBoolean accepts the
        /// "True"/"False" text that SaveTo writes.
        /// </summary>
        public static Player CreateFrom(XmlNode node) {
            return new Player(node.Attributes["Name"].Value, (Difficulty)Enum.Parse(typeof(Difficulty), node.Attributes["CurrentDifficulty"].Value, true), Convert.ToInt32(node.Attributes["CurrentLevel"].Value), Convert.ToInt64(node.Attributes["CurrentPoints"].Value), Convert.ToSingle(node.Attributes["FxVolume"].Value, Globals.Instance.InvariantCultureInfo), Convert.ToSingle(node.Attributes["MusicVolume"].Value, Globals.Instance.InvariantCultureInfo), Convert.ToBoolean(node.Attributes["GamepadVibration"].Value));
        }

        public void SaveTo(XmlDocument document, XmlNode node) {
            XmlAttribute attr;

            attr = document.CreateAttribute("Name");
            attr.Value = this.Name;
            node.Attributes.Append(attr);

            attr = document.CreateAttribute("CurrentDifficulty");
            // Stored as the enum member name, which Enum.Parse in CreateFrom turns back into the
            // value.
            attr.Value = this.CurrentDifficulty.ToString();
            node.Attributes.Append(attr);

            attr = document.CreateAttribute("CurrentLevel");
            attr.Value = "" + this.CurrentLevel;
            node.Attributes.Append(attr);
            
            attr = document.CreateAttribute("CurrentPoints");
            attr.Value = "" + this.CurrentPoints;
            node.Attributes.Append(attr);

            attr = document.CreateAttribute("FxVolume");
            // The invariant culture keeps "." as the decimal separator whatever the system locale,
            // matching CreateFrom.
            attr.Value = this.FxVolume.ToString(Globals.Instance.InvariantCultureInfo);
            node.Attributes.Append(attr);

            attr = document.CreateAttribute("MusicVolume");
            attr.Value = this.MusicVolume.ToString(Globals.Instance.InvariantCultureInfo);
            node.Attributes.Append(attr);

            attr = document.CreateAttribute("GamepadVibration");
            attr.Value = "" + this.GamepadVibration;
            node.Attributes.Append(attr);
        }
    }
}
