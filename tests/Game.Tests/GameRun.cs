using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

// The games of one test run on real-time server timers; run the tests one at a time, so a busy machine does not skew them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run as a user makes it: the server stand-in (in this process, on a free loopback port) and one or
/// more hosts (the game, each its own process, driven by its typed commands).
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly Server.GameServer server;
    readonly string dir = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));
    readonly List<GameHost> hosts = new List<GameHost>();

    public GameRun()
    {
        Directory.CreateDirectory(dir);
        server = new Server.GameServer(Path.Combine(dir, "server.json"), null);
        server.Start(0);
    }

    /// <summary>A player who has played on this device before: his tourist account exists and has finished
    /// the tutorial.</summary>
    public Server.Account Returning(string device)
    {
        Server.Account a = server.Create(device, "TOURIST_PASSWORD_PLACEHOLDER");
        a.props["hasFinishGuide"] = (byte)1;
        return a;
    }

    /// <summary>Starts the game on the device, logs in as its tourist and closes the daily-task reminder.</summary>
    public GameHost InHall(string device, string lang = "en_US")
    {
        GameHost h = Host(device, lang);
        h.Tourist();
        h.CloseReminder();
        return h;
    }

    /// <summary>Starts the game on a device; the same device keeps its saved data between starts. A published
    /// start logs in through QuickSDK.</summary>
    public GameHost Host(string device, string lang = "en_US", bool published = false)
    {
        var host = new GameHost(device, DataOf(device), server.Port, lang, published);
        hosts.Add(host);
        return host;
    }

    /// <summary>The device's persistent data folder.</summary>
    public string DataOf(string device) { return Path.Combine(dir, device); }

    public void Dispose()
    {
        foreach (GameHost h in hosts) h.Dispose();
        server.Stop();
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }
}

public sealed class GameHost : IDisposable
{
    readonly Process process;

    public GameHost(string device, string data, int port, string lang, bool published)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
        };
        foreach (string a in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--server", "127.0.0.1:" + port,
            "--device", device, "--data", data, "--lang", lang, "--log" }) psi.ArgumentList.Add(a);
        if (published) psi.ArgumentList.Add("--published");
        process = Process.Start(psi);
    }

    /// <summary>Runs one command and returns what the game printed meanwhile (its log included).</summary>
    public string Do(string command)
    {
        process.StandardInput.WriteLine(command);
        var sb = new StringBuilder();
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && line != "ok") sb.AppendLine(line);
        Assert.True(line != null, "the host ended: " + sb);
        Assert.False(sb.ToString().Contains("[exception]"), sb.ToString());
        Assert.False(sb.ToString().Contains("获取资源包路径错误"), sb.ToString());   // an asset the game asks for is missing
        return sb.ToString();
    }

    public string Screen() { return Do("screen"); }
    public string Wait(float seconds) { return Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)); }

    /// <summary>Runs the game a second at a time until the screen shows the text.</summary>
    public string WaitFor(string text, int seconds = 30)
    {
        foreach (int i in Seconds(seconds))
        {
            Wait(1);
            string screen = Screen();
            if (screen.Contains(text)) return screen;
        }
        throw new Xunit.Sdk.XunitException("not on screen after " + seconds + " s: " + text + "\n" + Screen());
    }

    /// <summary>Counts the seconds of a wait that lasts that many seconds of game time and at least as many of
    /// real time: the server stand-in's timers (the AI tank's turn, the delay before the next turn) run in real time.</summary>
    public static IEnumerable<int> Seconds(int seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        for (int i = 0; i < seconds || clock.Elapsed.TotalSeconds < seconds; i++)
            yield return i;
    }

    /// <summary>Logs in through the login screen's account panel.</summary>
    public void LogIn(string account, string password, string name = null)
    {
        WaitFor("bt_accLogin");
        Do("click bt_accLogin");
        Do("type panel/account " + account);
        Do("type panel/password " + password);
        if (name != null) Do("type panel/name " + name);
        Do("click panel/bt_register");
    }

    /// <summary>Logs in with the login screen's tourist button, once it shows.</summary>
    public void Tourist()
    {
        WaitFor("bt_touristLogin");
        Assert.DoesNotContain("error: ", Do("click bt_touristLogin"));
    }

    /// <summary>Closes the daily-task reminder that greets a player in the hall after he logs in.</summary>
    public void CloseReminder()
    {
        WaitFor("DailytaskTipsPanel");
        Do("click DailytaskTipsPanel");
    }

    public bool Ended { get { return process.HasExited; } }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}
