/*
 * Stores how many copies of a letter the bags receive and how many points the letter is worth,
 * both fixed at construction.
 */
namespace DinosaurVocabularySlaughter.LevelObjects.DictionaryObjects {
    public class LetterInfo {
        private int count;
        private int points;

        public int Count { get { return count; } }
        public int Points { get { return points; } }

        public LetterInfo(int count, int points) {
            this.count = count;
            this.points = points;
        }
    }
}
