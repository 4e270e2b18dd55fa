/*
 * Loads, holds and saves the player records, the high-score table and the best-words table, all
 * kept in one XML document. The constructor reads the copy in the storage container when the game
 * is not in trial mode and a device exists, and otherwise the file under Content. Save writes the
 * three lists back in the same element order the constructor reads them by position. SignPlayer
 * picks or creates the static current player, which CheckHighscore and CheckBigWord use to insert
 * ranked entries into their fixed-length lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;

namespace DinosaurVocabularySlaughter.Data
{
    /// <summary>
    /// Holds data related to the player
    /// </summary>
    public class GameData
    {
        #region Fields

        /// <summary>
        /// Static and shared by all instances; CheckHighscore and CheckBigWord dereference it, so
        /// SignPlayer has to run before them.
        /// </summary>
        private static Player currentPlayer;
        
        private static GameData instance;
        private List<Player> players;
        private List<Highscore> highscores;
        private List<BigWord> bigWords;

        #endregion

        #region Properties

        public static Player CurrentPlayer
        {
            get { return currentPlayer; }
            set { currentPlayer = value; }
        }

        /// <summary>
        /// Only a holder: nothing here creates the instance, so it stays null until some caller
        /// assigns it.
        /// </summary>
        public static GameData Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public List<Player> Players
        {
            get { return players; }
            set { players = value; }
        }

        public List<Highscore> Highscores
        {
            get { return highscores; }
            set { highscores = value; }
        }

        public List<BigWord> BigWords
        {
            get { return bigWords; }
            set { bigWords = value; }
        }


        #endregion

        #region  Initialization

        public GameData()
        {
            // Any exception in loading or parsing is swallowed, so lists not yet assigned when it
            // happens stay null.
            try
            {
                StorageContainer sc = null;
                string fileName = null;

                try
                {
                    // Errors while opening the container are swallowed and leave fileName null, so
                    // the shipped file under Content is used.
                    if (!Guide.IsTrialMode && GameGlobals.Globals.Instance.StorageDevice != null)
                    {
                        sc = GameGlobals.Globals.Instance.StorageDevice.OpenContainer("Dinosaur");

                        if (File.Exists(sc.Path + "/Content/PlayerData/PlayerData.xml"))
                        {
                            fileName = sc.Path + "/Content/PlayerData/PlayerData.xml";
                        }
                    }
                }
                catch
                {
                }

                if (fileName == null)
                {
                    fileName = "Content/PlayerData/PlayerData.xml";
                }

                XmlDocument doc = new XmlDocument();
                try
                {
                    using FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read);
                    doc.Load(fs);
                }
                catch (Exception)
                {
                    //The storage device's copy can't be read: the shipped player data is read instead
                    doc.Load("Content/PlayerData/PlayerData.xml");
                }
                finally
                {
                    // The container is disposed only after the document has been read from it.
                    if (sc != null) { sc.Dispose(); }
                }

                // Index 1 skips the XML declaration that Save writes first; the children of Data
                // are then taken by position as Players, Highscores and BigWords.
                XmlNode dataNode = doc.ChildNodes[1];
                XmlNode playersNode = dataNode.ChildNodes[0];
                Players = new List<Player>();
                foreach (XmlNode node in playersNode.ChildNodes)
                {
                    Players.Add(Player.CreateFrom(node));
                }

                XmlNode highscoresNode = dataNode.ChildNodes[1];
                Highscores = new List<Highscore>();
                foreach (XmlNode node in highscoresNode.ChildNodes)
                {
                    Highscores.Add(Highscore.CreateFrom(node));
                }

                XmlNode bigWordsNode = dataNode.ChildNodes[2];
                BigWords = new List<BigWord>();
                foreach (XmlNode node in bigWordsNode.ChildNodes)
                {
                    BigWords.Add(BigWord.CreateFrom(node));
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        public bool Save()
        {
            // While the storage device is in the retry state nothing is written, yet success is
            // reported.
            if (GameGlobals.Globals.Instance.StorageDeviceState == GameGlobals.StorageDeviceState.Retry) { return true; }

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", null, "yes");
                doc.AppendChild(dec);

                XmlNode dataNode = doc.CreateNode(XmlNodeType.Element, "Data", "");
                doc.AppendChild(dataNode);
                XmlNode playersNode = doc.CreateNode(XmlNodeType.Element, "Players", "");
                dataNode.AppendChild(playersNode);

                XmlNode playerNode;
                foreach (Player player in Players)
                {
                    // Each element is named after the object's runtime type and filled by the
                    // object's own SaveTo.
                    playerNode = doc.CreateNode(XmlNodeType.Element, player.GetType().Name, "");
                    player.SaveTo(doc, playerNode);
                    playersNode.AppendChild(playerNode);
                }

                XmlNode highscoresNode = doc.CreateNode(XmlNodeType.Element, "Highscores", "");
                dataNode.AppendChild(highscoresNode);

                XmlNode highscoreNode;
                foreach (Highscore highscore in Highscores)
                {
                    highscoreNode = doc.CreateNode(XmlNodeType.Element, highscore.GetType().Name, "");
                    highscore.SaveTo(doc, highscoreNode);
                    highscoresNode.AppendChild(highscoreNode);
                }

                XmlNode bigWordsNode = doc.CreateNode(XmlNodeType.Element, "BigWords", "");
                dataNode.AppendChild(bigWordsNode);

                XmlNode bigWordNode;
                foreach (BigWord bigWord in BigWords)
                {
                    bigWordNode = doc.CreateNode(XmlNodeType.Element, bigWord.GetType().Name, "");
                    bigWord.SaveTo(doc, bigWordNode);
                    bigWordsNode.AppendChild(bigWordNode);
                }

                // Without a storage device the document is built but not written, and Save still
                // returns true.
                if (GameGlobals.Globals.Instance.StorageDevice != null)
                {
                    using StorageContainer sc = GameGlobals.Globals.Instance.StorageDevice.OpenContainer("Dinosaur");

                    string savePath = sc.Path + "/Content/PlayerData/";
                    if (!Directory.Exists(savePath)) { Directory.CreateDirectory(savePath); }

                    doc.Save(savePath + "PlayerData.xml");
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception, from building or from writing, becomes false.
                return false;
            }
        }

        public void SignPlayer(string playerName)
        {
            // Names are compared exactly with ==, so a name differing only in case creates a
            // separate player.
            foreach (Player player in Players)
            {
                if (player.Name == playerName)
                {
                    CurrentPlayer = player;
                    return;
                }
            }

            // An unknown name gets a new player with default settings, added to the list so the
            // next Save keeps it.
            CurrentPlayer = new Player(playerName, Difficulty.Normal, 0, 0, 0.8f, 0.8f, true);
            Players.Add(CurrentPlayer);
        }

        public void CheckHighscore()
        {
            // The last entry is the lowest place: a lower score changes nothing, and an empty list
            // makes this index throw.
            if (Highscores[Highscores.Count - 1].Score > CurrentPlayer.CurrentPoints) { return; }

            int i = 0;
            // The downward scan leaves i at the lowest index whose score is not above the
            // player's; e.g. scores 500, 300, 100 and 300 points give i = 1, the insert makes 500,
            // 300 (new), 300, 100, and the removal below trims it to 500, 300, 300.
            for (int j = Highscores.Count - 1; j >= 0; j--)
            {
                if (Highscores[j].Score <= CurrentPlayer.CurrentPoints)
                {
                    i = j;
                }
            }

            Highscores.Insert(i, new Highscore(CurrentPlayer.Name, CurrentPlayer.CurrentPoints));
            // Dropping the last entry keeps the table at its original length.
            Highscores.RemoveAt(Highscores.Count - 1);
        }

        public bool CheckBigWord(string word, float wordPower)
        {
            // Same ranking scheme as CheckHighscore, using GetWordPower in place of the score.
            if (GetWordPower(BigWords[BigWords.Count - 1].Word) > wordPower) { return false; }

            int i = 0;
            // The scan leaves i at the first entry whose power is not above the new word's, and
            // meeting the same word anywhere returns false, so a word is listed at most once.
            for (int j = BigWords.Count - 1; j >= 0; j--)
            {
                if (GetWordPower(BigWords[j].Word) <= wordPower && BigWords[j].Word != word)
                {
                    i = j;
                }
                else if (BigWords[j].Word == word) { return false; }
            }

            BigWords.Insert(i, new BigWord(CurrentPlayer.Name, word));
            BigWords.RemoveAt(BigWords.Count - 1);

            return true;
        }

        public float GetWordPower(string word)
        {
            float res = 0;
            foreach (char letter in word)
            {
                // Each letter adds its point value minus one, so letters worth 1 point add
                // nothing.
                res += Dictionary.Instance.LetterInfos[letter].Points - 1;
            }
            // Length counts quadratically from two letters: a four-letter word with letters worth
            // 1, 1, 2 and 3 scores (4 - 2)² + (0 + 0 + 1 + 2) = 7.
            return (float)Math.Pow(word.Length - 2, 2) + res;
        }
    }
}
