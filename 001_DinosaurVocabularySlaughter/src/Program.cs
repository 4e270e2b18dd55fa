namespace DinosaurVocabularySlaughter
{
#if WINDOWS || XBOX
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (DinosaurGame game = new DinosaurGame())
            {
                game.Run();
            }
        }
    }
#endif
}
