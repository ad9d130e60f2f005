// Stand-in for Stan's Assets FB_Result: the outcome of a Facebook request.
public class FB_Result
{
    public FB_Result(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }

    public bool IsSucceeded { get; private set; }

    public bool IsFailed
    {
        get { return !IsSucceeded; }
    }
}
