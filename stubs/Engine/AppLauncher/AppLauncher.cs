// Stand-in for the AppLauncher native bridge that opens the social apps: prints the URL.
using UnityEngine;

public static class AppLauncher
{
    public static void LaunchFacebook(string url) { Application.OpenURL(url); }
    public static void LaunchWeibo(string url) { Application.OpenURL(url); }
}
