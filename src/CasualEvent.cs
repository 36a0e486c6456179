/// <summary>
/// Pairs a dialogue name with a step number, set by the two-argument constructor or afterwards.
/// </summary>
public class CasualEvent
{
    public CasualEvent()
    {
    }

    public CasualEvent(string _dialogueName, int _stepNumber)
    {
        dialogueName = _dialogueName;
        stepNumber = _stepNumber;
    }

    public string dialogueName { get; set; }

    public int stepNumber { get; set; }
}
