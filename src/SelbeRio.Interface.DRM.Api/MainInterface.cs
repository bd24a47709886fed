namespace SelbeRio.Interface.DRM.Api
{
    public static class MainInterface
    {
        /// <summary>Whether the game is bought. Nothing in the program buys it, so it stays false.</summary>
        public static bool ownsGame { get; internal set; }
    }
}
