namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// Tutorial sequences by number.
    /// </summary>
    public enum TutorialSequenceEnum
    {
        TutorialSequence__01DeLoreanIntro = 1,
    }
}
