/// <summary>
/// Dialogue types as GameManager.StartDialogue takes them: 0 a normal dialogue, 3 a tutorial.
/// </summary>
public enum DialoguePosition
{
    Full = 0,
    Tutorial = 3
}
