/// <summary>
/// Tutorial triggers; the data is the trigger's name, or an object[] of a name and a value.
/// </summary>
public enum TutorialEvent
{
    Tutorial,
}
