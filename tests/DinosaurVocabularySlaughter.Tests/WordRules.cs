/*
 * Checks exact word lookup in the dictionary, that a linked line of letter bubbles announces its
 * longest word read from either end, and that the letter bag deals each letter exactly its listed
 * count. The tests share Play.Game's level and Dictionary.Instance, so the chain and bag tests
 * reset that state before acting.
 */
using System.Collections.Generic;
using System.Linq;
using DinosaurVocabularySlaughter.LevelObjects;
using DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects;
using Xunit;

namespace DinosaurVocabularySlaughter.Tests
{
    /// <summary>
    /// The word rules: the dictionary's search, the word a chain of bubbles spells, the letter bag.
    /// </summary>
    public class WordRules
    {
        private readonly Play play = Play.Game;

        /// <summary>
        /// Prefixes ("wav") and extensions ("zooms") of listed words must fail, so lookup is exact.
        /// </summary>
        [Theory]
        [InlineData("wave", true)]
        [InlineData("wavx", false)]
        [InlineData("wav", false)]
        [InlineData("waves", true)]
        [InlineData("aardvark", true)]
        [InlineData("zoom", true)]
        [InlineData("zooms", false)]
        public void DictionaryHoldsExactlyItsListedWords(string word, bool listed)
        {
            Assert.Equal(listed, Dictionary.Instance.Contains(word));
        }

        [Theory]
        [InlineData("waves", "waves")]
        [InlineData("sevaw", "waves")]
        [InlineData("wavex", "wave")]
        [InlineData("wavx", "")]
        public void BubbleChainAnnouncesTheLongestWordEitherWay(string chain, string announced)
        {
            Level level = play.Level;
            // Starts empty so the assertion sees only what this search announces.
            level.WordBubbles = new List<Bubble>();
            List<Bubble> bubbles = chain.Select(letter => new Bubble(level, letter)).ToList();
            // Links neighbours both ways, so "wavex" forms the line w-a-v-e-x.
            for (int i = 1; i < bubbles.Count; i++)
            {
                bubbles[i - 1].Connections.Add(bubbles[i]);
                bubbles[i].Connections.Add(bubbles[i - 1]);
            }

            // The search starts from a path holding only the first bubble. "sevaw" yields "waves",
            // so reversed reading counts, and "wavx" announces nothing.
            bubbles[0].SearchForWords(new List<List<Bubble>> { new List<Bubble> { bubbles[0] } }, new List<List<Bubble>>());

            Assert.Equal(announced, string.Concat(level.WordBubbles.Select(bubble => bubble.Letter)));
        }

        [Fact]
        public void LetterBagDealsEachLetterAsOftenAsLettersXmlSays()
        {
            Dictionary dictionary = Dictionary.Instance;
            foreach (bool consonant in new[] { false, true })
            {
                Play.EmptyLetterBag();
                // The != keeps the "aeiou" letters when consonant is false and all others when
                // true.
                var letters = dictionary.LetterInfos.Where(pair => "aeiou".Contains(pair.Key) != consonant).ToList();

                // Draws as many letters as the counts sum to, so counts a:2 and e:1 give three
                // draws.
                List<char> dealt = letters.SelectMany(pair => Enumerable.Repeat(0, pair.Value.Count))
                    .Select(_ => dictionary.GenerateLetter(consonant)).ToList();

                Assert.All(letters, pair => Assert.Equal(pair.Value.Count, dealt.Count(letter => letter == pair.Key)));
            }
        }
    }
}
