// Stand-in for the Bugly crash-report agent: does nothing.
public static class BuglyAgent
{
    public static void ConfigDebugMode(bool enable) { }
    public static void InitWithAppId(string appId) { }
    public static void EnableExceptionHandler() { }
}
