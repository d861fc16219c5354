/*
 * These tests drive Benchy the way a game would, through GameScript's Begin/End and
 * BeginInjected/EndInjected pairs, and then read the results from Benchy's static getters. xUnit
 * builds a new BenchyTests for each test, so each test starts a new Benchy, and frames advance
 * only when RunFrames or UpdateHolding calls Update. Tag builds the profile keys that the tests
 * look up from the method name and the calling test. Printed captures what the stub GUI writes to
 * the console so that widgets and labels can be checked as text. Save and Load round-trip through
 * a new temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;
using Location = BenchyRuntime.Location;

// A game's script, profiled the way a game wraps its methods.
public class GameScript : MonoBehaviour
{
    /// <summary>
    /// Going by the keys the tests look up, the parameterless pair records under the method's own
    /// name and the named pair under "Aim (mp)", both as children of the calling test; the sleep
    /// makes each call last at least 2 ms.
    /// </summary>
    public void Tick()
    {
        Benchy.Begin();
        Benchy.Begin("Aim");
        Thread.Sleep(2);
        Benchy.End("Aim");
        Benchy.End();
    }

    /// <summary>
    /// An injected pair with no class argument is looked up by the tests under "Static.Fire".
    /// </summary>
    public void Fire()
    {
        Benchy.BeginInjected("Fire");
        Thread.Sleep(2);
        Benchy.EndInjected("Fire");
    }

    public void Shoot()
    {
        Reload();
    }

    /// <summary>
    /// The tests find this under "Weapon.Reload" as a child of the test itself, not of Shoot.
    /// </summary>
    private void Reload()
    {
        Benchy.BeginInjected("Reload", "Game (Weapon)");
        Thread.Sleep(2);
        Benchy.EndInjected("Reload", "Game (Weapon)");
    }

    /// <summary>
    /// Both ends come without a matching begin, and the test expects nothing to be recorded for
    /// them.
    /// </summary>
    public void Stop()
    {
        Benchy.End();
        Benchy.EndInjected("Fire");
    }
}

public class Crate : MonoBehaviour
{
}

// One class: the tests share Benchy's static state and must not run in parallel.
public class BenchyTests
{
    /// <summary>
    /// Both are rebuilt for each test, but the profile data they feed is static and carries over
    /// unless a test resets it.
    /// </summary>
    private readonly Benchy benchy = new Benchy();
    private readonly GameScript script = new GameScript();

    public BenchyTests()
    {
        benchy.Start();
    }

    /// <summary>
    /// CallerMemberName fills in the name of the test that calls Tag, also from its lambdas, so
    /// Tag("Tick") inside test X gives "GameScript.Tick ( Child of: BenchyTests.X )".
    /// </summary>
    private static string Tag(string name, [CallerMemberName] string test = "")
    {
        return "GameScript." + name + " ( Child of: BenchyTests." + test + " )";
    }

    /// <summary>
    /// The 15 ms pause after each Update keeps the frame rate below about 67, which is what the FPS
    /// range checks rely on.
    /// </summary>
    private void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            benchy.Update();
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// GC.KeepAlive keeps the block reachable until Update has measured the heap, so an optimised
    /// build cannot collect it first.
    /// </summary>
    private void UpdateHolding(int bytes)
    {
        var block = new byte[bytes];
        benchy.Update();
        GC.KeepAlive(block);
    }

    /// <summary>
    /// Console.Out is restored in finally even if draw throws, so a failing render cannot swallow
    /// later output; Debug.LogError writes to Console.Error and is not captured.
    /// </summary>
    private static string Printed(Action draw)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            draw();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// The GUID makes the parent folder unique, so Single fails unless Save created exactly one
    /// subfolder in it.
    /// </summary>
    private static string SaveToNewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "benchy-" + Guid.NewGuid());
        Assert.True(Benchy.Save(Path.Combine(folder, "session.csv")));
        return Directory.GetDirectories(folder).Single();
    }

    [Fact]
    public void FpsIsMeasuredEachFrameAndSummarisedOnceTheCaptureStarts()
    {
        // The FPS label is drawn once before any frame and its output discarded; after that, each
        // of the 75 frames is expected to count once in every FPS summary.
        Printed(() => BenchyRuntime.DisplayCurrentFPS(0, 0, 100, 20));
        RunFrames(75);

        // With 15 ms pauses the rate stays under about 67, so 20 to 200 leaves room for slow
        // machines.
        Assert.InRange(Benchy.GetCurrentFPS, 20, 200);
        Assert.InRange(Benchy.GetAverageFPS, Benchy.GetLowestFPS, Benchy.GetHighestFPS);
        foreach (string entry in new[] { "Average FPS", "Burst FPS", "Lowest FPS" })
        {
            Assert.Equal(75, Benchy.GetProfileFPS[entry].totalCalls);
        }
    }

    [Fact]
    public void MemoryFootprintFollowsTheHeapAndKeepsItsPeak()
    {
        // The 64,000,000-byte block is alive during that Update, so both the current and the peak
        // figure should include it.
        UpdateHolding(64000000);
        double peak = Benchy.GetPeakMemoryAlloc;
        Assert.True(peak >= 64000000);
        // After the collection the current figure falls below the block's size, but the peak keeps
        // its earlier value.
        GC.Collect();
        benchy.Update();

        Assert.True(Benchy.GetMemoryAlloc < 64000000);
        Assert.Equal(peak, Benchy.GetPeakMemoryAlloc);
    }

    [Fact]
    public void MethodsWrappedInBeginEndAreProfiledWithTheirCaller()
    {
        // Benchy does not report running until it has had its first Update.
        Assert.False(Benchy.IsRunning);
        RunFrames(1);
        for (int i = 0; i < 3; i++)
        {
            script.Tick();
        }

        Assert.True(Benchy.IsRunning);
        var method = Benchy.GetProfile[Tag("Tick")];
        Assert.Equal(3, method.totalCalls);
        // Three calls that each sleep 2 ms give at least 6 ms in total.
        Assert.True(method.totalMilliseconds >= 6);
        Assert.NotEmpty(method.complexType);
        // No Update runs between the calls, so every sample holds the same FPS value that is
        // current now.
        Assert.All(method.complexType, sample => Assert.Equal(Benchy.GetCurrentFPS, sample.currentFPS));
        Assert.Equal(3, Benchy.GetProfile[Tag("Aim (mp)")].totalCalls);
    }

    [Fact]
    public void EndWithoutBeginRecordsNothing()
    {
        script.Stop();

        Assert.Empty(Benchy.GetProfile);
    }

    [Fact]
    public void InjectedCallsAreProfiledUnderStaticOrTheirClassName()
    {
        for (int i = 0; i < 5; i++)
        {
            script.Fire();
        }
        script.Shoot();

        var fire = Benchy.GetProfile["Static.Fire ( Child of: BenchyTests.InjectedCallsAreProfiledUnderStaticOrTheirClassName )"];
        Assert.Equal(5, fire.totalCalls);
        Assert.True(fire.totalMilliseconds >= 10);
        var reload = Benchy.GetProfile["Weapon.Reload ( Child of: BenchyTests.InjectedCallsAreProfiledUnderStaticOrTheirClassName )"];
        Assert.Equal(1, reload.totalCalls);
        Assert.True(reload.totalMilliseconds >= 2);
    }

    [Fact]
    public void CallStacksAndTheCallerTreeNameEachProfiledTag()
    {
        script.Tick();
        script.Tick();

        var info = Benchy.GetCallStackInformation.Single(i => i.method == Tag("Tick"));
        Assert.Equal("BenchyTests.cs", Path.GetFileName(info.methodSourceFile));
        Assert.True(info.methodSourceFileLineNumber > 0);
        Assert.StartsWith("GameScript.Tick()", info.methodStack);
        Assert.Contains("BenchyTests.CallStacksAndTheCallerTreeNameEachProfiledTag()", info.methodStack);
        // The nested Aim section and Tick get separate item IDs, and each has a parent.
        var entries = Benchy.GetClassEntries().Where(e => e.key == Tag("Tick") || e.key == Tag("Aim (mp)")).ToList();
        Assert.Equal(2, entries.Count);
        Assert.NotEqual(entries[0].ItemID, entries[1].ItemID);
        Assert.All(entries, e => Assert.NotNull(e.ParentItemID));
        Assert.Equal("BenchyTests", Benchy.Context());
        Assert.Equal(nameof(CallStacksAndTheCallerTreeNameEachProfiledTag), Benchy.GetParentMethod().Name);

        Benchy.ClearClassEntries();
        Assert.Empty(Benchy.GetClassEntries());
    }

    [Fact]
    public void TracingSamplesTheFpsTimeLineAtTheCycleRate()
    {
        Printed(() => BenchyRuntime.DisplayCurrentFPS(0, 0, 100, 20));
        // A 100 Hz cycle lets 20 frames of about 15 ms each produce timeline samples; finally puts
        // back 1 because this setting is static and shared with later tests.
        Benchy.cycleHertz = 100;
        try
        {
            Benchy.Tracing = false;
            RunFrames(20);
            Assert.Empty(Benchy.GetProfileFPSTimeLine);

            Benchy.Tracing = true;
            RunFrames(20);
            Assert.NotEmpty(Benchy.GetProfileFPSTimeLine);
        }
        finally
        {
            Benchy.cycleHertz = 1;
        }
    }

    [Fact]
    public void ObjectsAliveAtQuitAreCountedByType()
    {
        // The stub Object constructor registers both crates, and no other test creates a Crate, so
        // the count is exactly 2.
        new Crate();
        new Crate();

        benchy.OnApplicationQuit();

        Assert.Equal(2, Benchy.GetProfileInstances["Crate"]);
        // Benchy objects from earlier tests are still in the stub's list, so only a lower bound
        // holds.
        Assert.True(Benchy.GetProfileInstances["Benchy"] >= 1);
        Assert.True((DateTime.Now - Benchy.GetLastRun).TotalSeconds < 5);
        // With the analyzer off, the second quit must leave the earlier counts as they were.
        Benchy.RunUnityScriptAndObjectAnalyzer = false;
        benchy.OnApplicationQuit();
        Benchy.RunUnityScriptAndObjectAnalyzer = true;
        Assert.Equal(2, Benchy.GetProfileInstances["Crate"]);
    }

    [Fact]
    public void ResetClearsEverythingRecorded()
    {
        Printed(() => BenchyRuntime.DisplayCurrentFPS(0, 0, 100, 20));
        script.Tick();
        RunFrames(2);
        benchy.OnApplicationQuit();

        benchy.Reset();

        Assert.Empty(Benchy.GetProfile);
        Assert.Empty(Benchy.GetProfileFPS);
        Assert.Empty(Benchy.GetProfileInstances);
        Assert.Empty(Benchy.GetCallStackInformation);
    }

    [Fact]
    public void SaveWritesTheSessionFilesInATimeStampedFolder()
    {
        script.Tick();
        RunFrames(2);

        string folder = SaveToNewFolder();

        // The subfolder is named with eight digits, a dash and six digits.
        Assert.Matches(@"^\d{8}-\d{6}$", Path.GetFileName(folder));
        var extensions = Directory.GetFiles(folder).Select(Path.GetExtension).OrderBy(e => e, StringComparer.Ordinal);
        // Ordinal sorting gives a fixed order for the ten file extensions that one save writes.
        Assert.Equal(new[] { ".cen", ".cmu", ".csi", ".csv", ".cty", ".fps", ".gen", ".pfp", ".pin", ".prf" }, extensions);
        Assert.Contains(Tag("Tick"), File.ReadAllText(Directory.GetFiles(folder, "*.prf").Single()));
    }

    [Fact]
    public void LoadBringsASavedSessionBack()
    {
        Printed(() => BenchyRuntime.DisplayCurrentFPS(0, 0, 100, 20));
        script.Tick();
        script.Tick();
        RunFrames(3);
        benchy.OnApplicationQuit();
        // The figures are taken before the save; the reset and the two extra frames then change
        // the live data, so Load has to restore these values.
        var fps = new[] { Benchy.GetAverageFPS, Benchy.GetLowestFPS, Benchy.GetHighestFPS };
        var memory = new[] { Benchy.GetMemoryAlloc, Benchy.GetPeakMemoryAlloc };
        string saved = Directory.GetFiles(SaveToNewFolder(), "*.csv").Single();
        benchy.Reset();
        RunFrames(2);

        Assert.True(Benchy.Load(saved));

        Assert.Equal(2, Benchy.GetProfile[Tag("Tick")].totalCalls);
        Assert.Equal(2, Benchy.GetProfile[Tag("Aim (mp)")].totalCalls);
        Assert.Equal(fps, new[] { Benchy.GetAverageFPS, Benchy.GetLowestFPS, Benchy.GetHighestFPS });
        Assert.Equal(memory, new[] { Benchy.GetMemoryAlloc, Benchy.GetPeakMemoryAlloc });
        // The three frames run before the save, not the two after the reset, are what come back.
        Assert.Equal(3, Benchy.GetProfileFPS["Average FPS"].totalCalls);
        Assert.Contains(Benchy.GetCallStackInformation, i => i.method == Tag("Tick"));
        Assert.Contains(Benchy.GetClassEntries(), e => e.key == Tag("Tick"));
        Assert.True(Benchy.GetProfileInstances["GameScript"] >= 1);
    }

    [Fact]
    public void LoadOfAFileThatIsNotASessionReturnsFalse()
    {
        string folder = Directory.CreateTempSubdirectory("benchy-").FullName;
        string empty = Path.Combine(folder, "empty.csv");
        File.WriteAllText(empty, "");

        // An empty file holds no session, so Load reports failure.
        Assert.False(Benchy.Load(empty));
    }

    [Fact]
    public void RenderWidgetDrawsTheOverviewAndTheExpensiveMethods()
    {
        script.Tick();
        RunFrames(1);

        string overview = Printed(() => BenchyRuntime.RenderWidget(Location.UpperLeft, BenchyRuntime.WidgetType.Overview));
        string expensive = Printed(() => BenchyRuntime.RenderWidget(Location.UpperRight, BenchyRuntime.WidgetType.ExpensiveMethodsMS));

        Assert.Contains("FPS Output", overview);
        Assert.Matches(@"Current:\t\t \d+ mb", overview);
        Assert.Contains("Most Expensive:\t " + Tag("Tick"), overview);
        // The stub's GUILayout.Label prints each label on its own line, so the method name is
        // followed by its time with three decimals and "ms".
        Assert.Matches(Regex.Escape(Tag("Tick")) + @"\n\d+\.\d{3}ms\n", expensive);
        Assert.Contains("Most Expensive:\t " + Tag("Tick"), expensive);
    }

    [Fact]
    public void EachWidgetListsTheProfiledMethodsAtEachCorner()
    {
        script.Tick();
        script.Tick();
        var tick = Benchy.GetProfile[Tag("Tick")];
        // This is the average per call in the same "0.000" format that the widgets print.
        string ms = (tick.totalTime_.TotalMilliseconds / tick.totalCalls).ToString("0.000");

        // Every corner must give the same content, since only the placement depends on location.
        foreach (Location location in Enum.GetValues(typeof(Location)))
        {
            string overview = Printed(() => BenchyRuntime.RenderOverviewWidget(location));
            Assert.Contains("Most Expensive:\t " + Tag("Tick"), overview);
            Assert.Contains(" at " + ms + " ms", overview);
            Assert.Contains("Most Executed:\t\t " + Tag("Aim (mp)"), overview);
            Assert.Contains("at 2 calls", overview);

            string calls = Printed(() => BenchyRuntime.RenderExecutedMethodsCallsWidget(location));
            Assert.Contains(Tag("Tick") + "\n2\n", calls);

            string callsPerc = Printed(() => BenchyRuntime.RenderExecutedMethodsPercWidget(location));
            Assert.Contains(Tag("Tick") + "\n100.0%\n", callsPerc);

            string expensive = Printed(() => BenchyRuntime.RenderExpensiveMethodsMSWidget(location));
            Assert.Contains(Tag("Tick") + "\n" + ms + "ms\n", expensive);
            Assert.Contains(" at " + ms + " ms", expensive);

            string expensivePerc = Printed(() => BenchyRuntime.RenderExpensiveMethodsPercWidget(location));
            Assert.Matches(Regex.Escape(Tag("Tick")) + @"\n\d+\.\d%\n", expensivePerc);
        }
    }

    [Fact]
    public void SingleLabelsShowTheirFigure()
    {
        script.Tick();
        RunFrames(1);
        var tick = Benchy.GetProfile[Tag("Tick")];

        string labels = Printed(() =>
        {
            BenchyRuntime.DisplayCurrentFPS(0, 0, 100, 20, "FPS");
            BenchyRuntime.DisplayLowestFPS(0, 20, 100, 20, "Low");
            BenchyRuntime.DisplayHighesttFPS(0, 40, 100, 20, "High");
            BenchyRuntime.DisplayMemoryUsage(0, 60, 100, 20, "Memory");
            BenchyRuntime.DisplayPeakMemoryUsage(0, 80, 100, 20, "Peak");
            BenchyRuntime.DisplayMostExpensiveMethodCall(0, 100, 100, 20, "Expensive");
            BenchyRuntime.DisplayMostExecutedMethodCall(0, 120, 100, 20, "Executed");
        });

        // The bracketed prefix is the rectangle that the stub GUI.Label prints before the text.
        Assert.Contains("[0, 0, 100, 20] FPS " + Benchy.GetAverageFPS.ToString("0"), labels);
        Assert.Contains("Low " + Benchy.GetLowestFPS.ToString("0"), labels);
        Assert.Contains("High " + Benchy.GetHighestFPS.ToString("0"), labels);
        // Bytes are shown as whole megabytes of 1,000,000, so for example 52,400,000 bytes prints
        // as "52 mb".
        Assert.Contains("Memory " + (Benchy.GetMemoryAlloc / 1000000.0).ToString("0") + " mb", labels);
        Assert.Contains("Peak " + (Benchy.GetPeakMemoryAlloc / 1000000.0).ToString("0") + " mb", labels);
        Assert.Contains("Expensive " + Tag("Tick") + " at " + (tick.totalTime_.TotalMilliseconds / tick.totalCalls).ToString("0.000") + " ms", labels);
        Assert.Contains("Executed " + Tag("Aim (mp)") + " with 1 calls", labels);
    }

    [Fact]
    public void CsvRowsReadBackAsWritten()
    {
        string file = Path.Combine(Directory.CreateTempSubdirectory("benchy-").FullName, "rows.csv");
        // A comma, embedded quotes and an empty field each test the quoting and splitting of the
        // CSV format.
        var written = new CsvRow { "Fire, \"now\"", "plain", "" };
        using (var writer = new CsvFileWriter(file))
        {
            writer.WriteRow(written);
        }

        // Starting from a row that already holds "stale" checks that ReadRow replaces the
        // contents; the second ReadRow returns false at the end of the file.
        var read = new CsvRow { "stale" };
        using (var reader = new CsvFileReader(file))
        {
            Assert.True(reader.ReadRow(read));
            Assert.Equal(written, read);
            Assert.False(reader.ReadRow(read));
        }
    }
}
