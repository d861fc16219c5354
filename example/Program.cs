// Plays Unity's part: attaches Benchy, runs the frames, draws the widgets from OnGUI, quits,
// then saves the session and loads it back.
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public class Player : MonoBehaviour
{
    private int frame;

    /// <summary>
    /// Each call brackets one frame with Benchy.Begin and End and times a nested "Move" section;
    /// the post-increment test means the injected "Fire" section runs on frames 0, 10, 20 and so
    /// on, so it runs on every tenth call.
    /// </summary>
    public void Update()
    {
        Benchy.Begin();
        Benchy.Begin("Move");
        Thread.Sleep(1);
        Benchy.End("Move");
        if (frame++ % 10 == 0)
        {
            Benchy.BeginInjected("Fire");
            Thread.Sleep(1);
            Benchy.EndInjected("Fire");
        }
        Benchy.End();
    }
}

public class Program
{
    public static void Main(string[] args)
    {
        var benchy = new Benchy();
        var player = new Player();
        benchy.Start();
        // The loop runs 180 frames, and the two widgets are drawn on frames 0, 60 and 120.
        for (int frame = 0; frame < 180; frame++)
        {
            benchy.Update();
            player.Update();
            if (frame % 60 == 0)
            {
                BenchyRuntime.RenderWidget(BenchyRuntime.Location.UpperLeft, BenchyRuntime.WidgetType.Overview);
                BenchyRuntime.RenderWidget(BenchyRuntime.Location.LowerRight, BenchyRuntime.WidgetType.ExpensiveMethodsMS);
            }
            Thread.Sleep(15);
        }
        benchy.OnApplicationQuit();

        // Save is given args[0], but the search below looks for files named after its stem plus an
        // underscore suffix, e.g. "run.csv" matches "run_*.csv" in that folder and its subfolders;
        // the newest by write time is taken, and Last throws if none exist.
        Benchy.Save(args[0]);
        string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
        string saved = Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(args[0]) + "_*.csv", SearchOption.AllDirectories)
            .OrderBy(File.GetLastWriteTime).Last();
        Benchy.Load(saved);
        BenchyRuntime.RenderExecutedMethodsCallsWidget(BenchyRuntime.Location.UpperRight);
    }
}
