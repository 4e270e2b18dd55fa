/*
 * Holds one player's name and score and maps them to XML attributes named PlayerName and Score.
 * SaveTo appends both attributes to a given node, and CreateFrom reads them back from one.
 */
#region USING DIRECTIVES

using System;
using System.Xml;

#endregion

namespace DinosaurVocabularySlaughter.Data
{
    public class Highscore
    {
        string playerName;
        public string PlayerName { get { return playerName; } set { playerName = value; } }
        long score;
        public long Score { get { return score; } set { score = value; } }

        public Highscore(string playerName, long score)
        {
            PlayerName = playerName;
            Score = score;
        }

        public static Highscore CreateFrom(XmlNode node)
        {
            // A missing attribute, or a Score that is not a whole number in 64-bit range, throws
            // here.
            return new Highscore(node.Attributes["PlayerName"].Value, Convert.ToInt64(node.Attributes["Score"].Value));
        }

        public void SaveTo(XmlDocument document, XmlNode node)
        {
            XmlAttribute attribute = document.CreateAttribute("PlayerName");
            attribute.Value = PlayerName;
            node.Attributes.Append(attribute);

            attribute = document.CreateAttribute("Score");
            attribute.Value = Score + "";
            node.Attributes.Append(attribute);
        }
    }
}
