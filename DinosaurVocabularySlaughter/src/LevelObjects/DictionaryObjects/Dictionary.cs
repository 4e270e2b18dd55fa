/*
 * Holds the word list and the letter distribution in one shared instance created on first access.
 * Words are loaded from a text file, and letter counts and points from an XML file. Words sit in a
 * char grid, one per row padded with '\0', and Contains finds them by binary search, which relies
 * on the rows being in sorted order. GenerateLetter draws letters without replacement from vowel
 * and consonant bags that FillLetters builds from the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects {
    public class Dictionary {
        private char[,] words;
        private Dictionary<char, LetterInfo> letterInfos;
        private List<char> consonantLetters;
        private List<char> vowelLetters;
        private static Dictionary instance;

        /// <summary>
        /// First access creates the instance and fills its words and letterInfos through Load's out
        /// parameters.
        /// </summary>
        public static Dictionary Instance { get { if(instance == null) { instance = new Dictionary(); Dictionary.Load(out instance.words, out instance.letterInfos); } return instance; } }
        public Dictionary<char, LetterInfo> LetterInfos { get { return letterInfos; } }

        public Dictionary() {
            consonantLetters = new List<char>();
            vowelLetters = new List<char>();
        }

        /// <summary>
        /// Recursive search over rows left..right. Characters are compared by code, so the search
        /// is case-sensitive. When a row and the word agree on every compared character, the
        /// shorter one sorts first. For example, searching "cat" against the row "cats" matches c,
        /// a and t and stops at i = 3; the row still has 's', so the left half is searched.
        /// </summary>
        private bool BinarySearch(char[] word, int left, int right) {
            bool found;

            if(left > right) {
                found = false;
            } else {
                int mid = (left + right) / 2;
                int i;

                for(i = 0; i <= words.GetUpperBound(1) && i < word.Length; i++) {
                    if(words[mid, i] > word[i]) {
                        return BinarySearch(word, left, mid - 1);
                    } else if(words[mid, i] < word[i]) {
                        return BinarySearch(word, mid + 1, right);
                    }
                }

                if(words[mid, i] == 0 && i < word.Length) {
                    return BinarySearch(word, mid + 1, right);
                } else if(words[mid, i] != 0 && i >= word.Length) {
                    return BinarySearch(word, left, mid - 1);
                }
                
                found = true;
            }

            return found;
        }

        public bool Contains(string word) {
            return BinarySearch(word.ToCharArray(), 0, words.GetUpperBound(0));
        }

        private static void Load(out char[,] wordArray, out Dictionary<char, LetterInfo> letterInfos) {
            /* Load wordArray */
            FileStream stream = new FileStream(@"Content/Words/Words.txt", FileMode.Open, FileAccess.Read);
            StreamReader reader = new StreamReader(stream);
            // The grid has one row per line of the file and 45 columns; cells a word does not fill
            // stay '\0'.
            wordArray = new char[File.ReadLines(@"Content/Words/Words.txt").Count(), 45];
            string line;
            int wordIndex = 0;

            while((line = reader.ReadLine()) != null) {
                for(int j = 0; j < line.Length; j++) {
                    wordArray[wordIndex, j] = line[j];
                }
                wordIndex++;
            }

            reader.Close();
            stream.Close();

            /* Load letterInfos */
            XmlDocument document = new XmlDocument();
            document.Load(@"Content/Words/Letters.xml");

            letterInfos = new Dictionary<char, LetterInfo>();

            foreach(XmlNode node in document.DocumentElement.ChildNodes) {
                // The key is the first character of the Name attribute; the inner text gives the
                // copy count and the Points attribute gives the score.
                letterInfos[node.Attributes["Name"].Value[0]] = new LetterInfo(Convert.ToInt32(node.InnerText), Convert.ToInt32(node.Attributes["Points"].Value));
            }
        }

        /// <summary>
        /// Only an empty bag is refilled, so the other bag keeps its remaining letters; a letter
        /// with Count 3 adds three copies.
        /// </summary>
        public void FillLetters() {
            bool fillVowels = vowelLetters.Count == 0;
            bool fillConsonants = consonantLetters.Count == 0;
            foreach(char letter in this.letterInfos.Keys) {
                for(int i = 0; i < letterInfos[letter].Count; i++) {
                    if(IsVowel(letter)) {
                        if(fillVowels) vowelLetters.Add(letter);
                    } else if(fillConsonants) {
                        consonantLetters.Add(letter);
                    }
                }
            }
        }

        public char GenerateLetter(bool consonant) {
            if(this.consonantLetters.Count == 0 || this.vowelLetters.Count == 0) {
                this.FillLetters();
            }
            List<char> letters = consonant ? this.consonantLetters : this.vowelLetters;
            char letter;
            int index = Globals.Instance.Random.Next(letters.Count);

            letter = letters[index];
            letters.RemoveAt(index);

            return letter;
        }

        /// <summary>
        /// Only lowercase a, e, i, o and u count; uppercase letters and 'y' are treated as
        /// consonants.
        /// </summary>
        public bool IsVowel(char c) {
            return "aeiou".Contains(c);
        }

        public string GetRandomWord() {
            string word;
            int wordIndex = Globals.Instance.Random.Next(words.GetLength(0));

            word = "";

            // Stops at the first '\0' or before column 44, so at most 44 characters are returned.
            for(int i = 0; words[wordIndex, i] != '\0' && i < words.GetUpperBound(1); i++) {
                word += words[wordIndex, i];
            }
            return word;
        }
    }
}
