namespace SelbeRio.Interface.Video
{
    /// <summary>What the video scene plays, and the scenes it goes back to.</summary>
    public class MovieConfig
    {
        public enum MovieType
        {
            Local
        }

        /// <summary>The config that the video scene reads.</summary>
        public static MovieConfig Current { get; private set; }

        public string movie;
        public string sceneOnEnd;
        public string sceneOnSkip;
        public MovieType type;
        /// <summary>The player's switches, in the order that Create takes them.</summary>
        public bool[] options;

        public static MovieConfig Create(string movie, string sceneOnEnd, string sceneOnSkip, bool option1, bool option2, bool option3, bool option4, bool option5, MovieType type, bool option6)
        {
            Current = new MovieConfig
            {
                movie = movie,
                sceneOnEnd = sceneOnEnd,
                sceneOnSkip = sceneOnSkip,
                type = type,
                options = new[] { option1, option2, option3, option4, option5, option6 }
            };
            return Current;
        }
    }
}
