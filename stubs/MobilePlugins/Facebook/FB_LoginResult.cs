// Stand-in for Stan's Assets FB_LoginResult: the outcome of a Facebook login, which the player may cancel.
public class FB_LoginResult : FB_Result
{
    public FB_LoginResult(bool isSucceeded, bool isCanceled)
        : base(isSucceeded)
    {
        IsCanceled = isCanceled;
    }

    public bool IsCanceled { get; private set; }
}
