namespace Assets.Scripts.Book
{
    /// <summary>The book and page that were open, kept across scenes.</summary>
    public static class BookManager
    {
        public static int BookIndex { get; set; }
        public static int LastSavedPage { get; set; }
    }
}
