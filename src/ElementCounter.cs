/// <summary>
/// An element with how many times it occurs.
/// </summary>
public class ElementCounter<TElement, TCounter>
{
    public ElementCounter(TElement element, TCounter counter)
    {
        Element = element;
        Counter = counter;
    }

    public TElement Element { get; private set; }

    public TCounter Counter { get; private set; }
}
