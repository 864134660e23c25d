namespace ElroDex.Core
{
    // Centralised scene-name strings used by SceneManager.LoadScene calls.
    // Adding a new scene: add a constant here, point the build-settings entry
    // at the matching .unity asset, and reference SceneNames.X in code -
    // never the bare string literal.
    public static class SceneNames
    {
        public const string Splash = "Splash";
        public const string Dash = "Dash";
        public const string JalveLin = "JalveLin";
        public const string FunRoller = "FunRoller";
    }
}
