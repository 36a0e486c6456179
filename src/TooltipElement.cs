/// <summary>
/// Carries a tooltip's id, title, text and type code, with a waiting time starting at 1.
/// </summary>
public class TooltipElement
{
    public string id { get; set; }
    public string titleString { get; set; }
    public string textString { get; set; }
    public int ttType { get; set; }
    public float waitingTime { get; set; }

	public TooltipElement() 
    {
        waitingTime = 1f;
    }
}
