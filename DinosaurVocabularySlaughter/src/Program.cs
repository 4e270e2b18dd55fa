namespace DinosaurVocabularySlaughter
{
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
            // Relative "Content/..." paths resolve against the executable folder, whatever folder
            // the game was launched from.
            System.IO.Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
            // Disposes the game once Run returns.
            using (DinosaurGame game = new DinosaurGame())
            {
                game.Run();
            }
        }
    }
}
