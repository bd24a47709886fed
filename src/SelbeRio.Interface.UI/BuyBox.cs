namespace SelbeRio.Interface.UI
{
    /// <summary>The box that offers the full magazine once the demo ends. Nothing buys here.</summary>
    public class BuyBox : InterfaceCanvasElement
    {
    }
}
