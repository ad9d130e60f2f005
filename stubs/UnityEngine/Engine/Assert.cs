// Stand-in for UnityEngine.Assertions.Assert: a failed assertion is logged as an error.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Debug.LogError("Assertion failed. Value was False\nExpected: True\n" + message);
            }
        }
    }
}
