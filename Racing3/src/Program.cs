namespace Racing3 {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args) {
            // Disposal runs when CrashCatcher returns or throws, so the game is always released.
            using (Racing3 game = new Racing3())
            Melradex.MelradexGame.CrashCatcher(game);
        }
    }
}
