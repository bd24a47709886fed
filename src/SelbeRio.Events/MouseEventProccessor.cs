namespace SelbeRio.Events
{
    /// <summary>
    /// Gates every MouseEventSystem: captureEvents lets any event through, and
    /// captureMouseMouveEvents lets ENTER and EXIT through.
    /// </summary>
    public class MouseEventProccessor
    {
        private static MouseEventProccessor instance;
        public static MouseEventProccessor Instance => instance ?? (instance = new MouseEventProccessor());

        public bool captureEvents = true;
        public bool captureMouseMouveEvents = true;
    }
}
