/*
 * Lazily builds, on first read, a table from each emotional state to the thought bubbles people
 * can show, loaded from an XML file of sentences.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DinosaurVocabularySlaughter.Data;

namespace DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects
{
    public class PeopleSentences
    {
        private static Dictionary<Person.EmotionalState, List<ThoughtBubble>> thoughtBubbles;

        /// <summary>
        /// Gets a dictionary contains all the people bubbles
        /// </summary>
        public static Dictionary<Person.EmotionalState, List<ThoughtBubble>> ThoughtBubbles
        {
            get
            {
                // Loading happens once; later reads return the cached static table.
                if (thoughtBubbles == null)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load("Content/Words/PeopleSentences.xml");

                    thoughtBubbles = new Dictionary<Person.EmotionalState, List<ThoughtBubble>>();

                    Person.EmotionalState emotion;
                    foreach (XmlNode emotionNode in xmlDocument.DocumentElement.ChildNodes)
                    {
                        // Each child of the root is named after an emotional state, matched
                        // ignoring case, and a name matching no state makes Enum.Parse throw;
                        // repeated elements for one state append to the same list.
                        emotion = (Person.EmotionalState)Enum.Parse(typeof(Person.EmotionalState), emotionNode.Name, true);

                        if (!thoughtBubbles.ContainsKey(emotion))
                        {
                            thoughtBubbles[emotion] = new List<ThoughtBubble>();
                        }

                        foreach (XmlNode contentNode in emotionNode.ChildNodes)
                        {
                            thoughtBubbles[emotion].Add(new ThoughtBubble(contentNode.InnerText));
                        }
                    }

                    // Adds the oh-teh-nos thought bubble
                    thoughtBubbles[Person.EmotionalState.OhTehNos] = new List<ThoughtBubble>();
                    // This assignment replaces any OhTehNos list read from the file, so after
                    // loading that state has exactly this one bubble.
                    thoughtBubbles[Person.EmotionalState.OhTehNos].Add(new ThoughtBubble("OH TEH NOS!"));
                }

                return thoughtBubbles;
            }
        }
    }
}
