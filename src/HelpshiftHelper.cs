using UnityEngine;

/// <summary>
/// The support service (help articles). No support service is built in: the calls are logged
/// and succeed.
/// </summary>
public class HelpshiftHelper
{
    private static HelpshiftHelper instance;

    public static HelpshiftHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new HelpshiftHelper();
            }
            return instance;
        }
    }

    public void InstallHelpshiftSDK()
    {
        Debug.Log("HelpshiftHelper: support service installed");
    }

    public void OpenFAQ()
    {
        Debug.Log("HelpshiftHelper: opening the help articles");
    }
}
