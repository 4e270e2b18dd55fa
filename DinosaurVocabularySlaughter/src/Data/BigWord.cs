/*
 * Holds one word paired with a player name, and converts it to and from two XML attributes,
 * PlayerName and Word, on a node the caller supplies.
 */
using System.Linq;
using System.Xml;

using GameGlobals;

namespace DinosaurVocabularySlaughter.Data {
    public class BigWord {
        private string playerName;
        private string word;

        public string PlayerName { get { return playerName; } set { playerName = value; } }
        public string Word { get { return word; } set { word = value; } }

        public BigWord(string playerName, string word) {
            this.PlayerName = playerName;
            this.Word = word;
        }

        /// <summary>
        /// Reads both attributes from the node; if either is missing, the attribute indexer returns
        /// null and .Value throws.
        /// </summary>
        public static BigWord CreateFrom(XmlNode node) {
            return new BigWord(node.Attributes["PlayerName"].Value, node.Attributes["Word"].Value);
        }

        public void SaveTo(XmlDocument document, XmlNode node) {
            XmlAttribute attr;

            attr = document.CreateAttribute("PlayerName");
            attr.Value = this.PlayerName;
            node.Attributes.Append(attr);
            
            attr = document.CreateAttribute("Word");
            // Concatenating with "" stores an empty string when Word is null.
            attr.Value = "" + this.Word;
            node.Attributes.Append(attr);
        }
    }
}
