// Stand-in for the PlayFab.ClientModels cloud-script request and result.
namespace PlayFab.ClientModels
{
    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public int? SpecificRevision;
    }

    public class ExecuteCloudScriptResult
    {
        public object FunctionResult;
    }
}
