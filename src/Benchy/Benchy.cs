/*
 * Times Unity code through paired Begin and End calls, each keyed by a tag built from the profiled
 * type, its method and that method's caller. All results live in static collections that every
 * method reads and writes. BeginInjected records call stacks, a parent/child method tree and
 * per-second samples, and EndInjected adds elapsed wall time and call counts to the same tag.
 * Update computes a running FPS and memory figures that the profiling calls stamp onto each
 * sample. Save writes every collection to CSV files in a timestamped folder, and Load reads them
 * back through the timestamp kept in the .csv index file.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic; 
using System.Reflection;
using Debug = UnityEngine.Debug;

/// <summary>
/// All state is static, so several attached instances would each drive Update against the same
/// collections, and Start on any one of them clears everything.
/// </summary>
public class Benchy : MonoBehaviour
{
    /// <summary>
    /// Gates the FPS averaging in Update and every TrackFPS call; when off, currentFPS stops
    /// changing and samples keep the last value.
    /// </summary>
    public  static bool RunFPSTests = true;
    /// <summary>
    /// Read only on application quit, where it decides whether per-type object counts are added to
    /// profileInstances.
    /// </summary>
    public  static bool RunUnityScriptAndObjectAnalyzer = true;
    public  static bool RunMethodProfiling = true;
    /// <summary>
    /// Gates the per-frame memory read in Update; when off, memoryalloc and peakmemoryalloc keep
    /// their last or loaded values.
    /// </summary>
    public  static bool RecordMemoryFootprint = true;

    public static int sensitivity = 25;
    /// <summary>
    /// Integer divisor for sample spacing: the timeline records at most once every 20000/cycleHertz
    /// ms, each tag keeps up to 26*(100/cycleHertz) per-second samples, and the totalMs offset is
    /// 20000/cycleHertz-200. At the default 1 these are 20000 ms, 2600 samples and 19800 ms; at 25
    /// they are 800 ms, 104 samples and 600 ms. Begin and End replace 0 with 1 before dividing.
    /// </summary>
    public static int cycleHertz = 1;

    /// <summary>
    /// Created lazily by GetClassEntries; code that indexes it directly, as SaveSpec does, depends
    /// on GetClassEntries having run first.
    /// </summary>
    private static List<ClassEntry>                     classEntries;
    /// <summary>
    /// Per-tag method timings. ProfilePoint is a struct, so every update reads a copy, changes it
    /// and stores it back under the same key.
    /// </summary>
    private static Dictionary<string, ProfilePoint>     profiles = new Dictionary<string, ProfilePoint>();
    /// <summary>
    /// FPS snapshots keyed by a UTC hour-minute-second string, so a second snapshot in the same
    /// second replaces the first.
    /// </summary>
    private static Dictionary<string, ProfileFPSTimeLine>profilesFPSTimeLine = new Dictionary<string, ProfileFPSTimeLine>();
    /// <summary>
    /// Counts of scene objects per type name, filled by FindLeaks on quit and restored by a load.
    /// </summary>
    private static Dictionary<string, int>              profileInstances = new Dictionary<string, int>();
    /// <summary>
    /// Nothing in this class adds to it; it is only cleared, saved to the .cmu file and loaded from
    /// it.
    /// </summary>
    public static Dictionary<string, double>            Cumulative = new Dictionary<string, double>();
    /// <summary>
    /// Holds the three FPS summary entries kept by TrackFPS, under the keys Burst FPS, Average FPS
    /// and Lowest FPS.
    /// </summary>
    private static Dictionary<string, ProfilePoint>     profilesFPS = new Dictionary<string, ProfilePoint>();
    /// <summary>
    /// One entry per tag. Null until Start, Reset or a load creates it, and BeginInjected and
    /// SaveSpec use it without a null check.
    /// </summary>
    private static List<CallStackInfo>                  callStackInformation;
    private static double                               averageFPS;
    /// <summary>
    /// Starts high so the first FPS that TrackFPS sees becomes the lowest; highestFPS starts at 0
    /// for the same reason.
    /// </summary>
    private static double                               lowestFPS  = 9999;
    private static double                               highestFPS = 0;
    private static double                               currentFPS;
    /// <summary>
    /// Frame count and sum of instantaneous FPS for the current averaging window in Update.
    /// </summary>
    private float frames = 0;
    private double accum = 0;
    /// <summary>
    /// Latest window average; currentFPS is copied from it each frame.
    /// </summary>
    private double fps   = 15;
    private float gotIntervals = 0;
    private float updateInterval = 1.0F;
    /// <summary>
    /// Starts at 0, so the first frame's delta covers the whole time since startup.
    /// </summary>
    private double lastSample = 0;
    /// <summary>
    /// Starting at 0 makes the first Update close a window at once, so fps is replaced on the very
    /// first frame.
    /// </summary>
    private double timeleft = 0.0;
    /// <summary>
    /// Bytes reported by GC.GetTotalMemory, narrowed to int.
    /// </summary>
    private static int       memoryalloc;
    private static int       peakmemoryalloc;
    /// <summary>
    /// Set to local time on quit and to the index file's creation time on load.
    /// </summary>
    private static DateTime  LastRun;
    /// <summary>
    /// When true, TrackFPS adds timeline snapshots; it is only reached while isPaused is true.
    /// </summary>
    public  static bool    Tracing = false;
    private static int     IdFPSTimeLine=0;
    /// <summary>
    /// Shared stopwatch. TrackFPS resets it after each timeline snapshot and BeginInjected reads
    /// its elapsed time for each sample, so one affects the other.
    /// </summary>
    private static Stopwatch   sw;
    
    /// <summary>
    /// Creates the list on first call, so callers always get a list, never null.
    /// </summary>
    public static List<ClassEntry> GetClassEntries(){if(classEntries==null){classEntries=new List<ClassEntry>();} return classEntries; }
    /// <summary>
    /// Empties the same list that later BeginInjected calls add to.
    /// </summary>
    public static void ClearClassEntries() {GetClassEntries().Clear();}


    /// <summary>
    /// Logs the executing assembly's file version as major.minor, then writes the session. It
    /// returns true whenever SaveSpec finishes; any exception from writing propagates to the
    /// caller.
    /// </summary>
    public static bool Save(string filename)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
       
		FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        
		string version = fileVersionInfo.FileMajorPart + "." + fileVersionInfo.FileMinorPart;
		Debug.Log("Saving version Benchy " + version + " file spec");
		 
        SaveSpec(filename);
       
        return true;
    }

	/// <summary>
	/// Writes each collection to its own CSV file in a new folder named by the local time in
	/// yyyyMMdd-HHmmss form, beside the given file. For out/run.csv and timestamp T the folder is
	/// out/T and the files are out/T/run_T.gen, run_T.prf and so on, ending with run_T.csv.
	/// callStackInformation must already exist (from Start, Reset or a load), because the .csi loop
	/// reads its Count.
	/// </summary>
	private static void SaveSpec(string filename)
    { 
 
		var timestamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
 
		// Removing the file name leaves its directory, and Path.Combine appends the timestamp
		// folder to it.
		string path = Path.Combine(filename.Replace(Path.GetFileName(filename),""), timestamp);
		
		System.IO.Directory.CreateDirectory(path);
		
		// The file keeps its name but moves into the new folder. Each writer below strips .csv
		// from it and adds _timestamp and its own extension.
		filename = Path.Combine(path,Path.GetFileName(filename));

        #region .gen
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".gen"))
        {  
                    // A single row of highest, average and lowest FPS, then current and peak
                    // memory, in the column order LoadSpec reads.
                    CsvRow row = new CsvRow();
                    row.Add(highestFPS.ToString());
                    row.Add(averageFPS.ToString());
                    row.Add(lowestFPS.ToString());
                    row.Add(memoryalloc.ToString());
                    row.Add(peakmemoryalloc.ToString());
                    writer.WriteRow(row);
            
        }
        #endregion

        #region .prf
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".prf"))
        {
                // One row per tag: total ms, FPS at the last event, call count, micro flag and
                // description. Newlines are removed from the key, and LoadSpec puts one back
                // before each '['. totalTime_ is not written, so a loaded tag starts with zero
                // accumulated time.
                for(int i = 0;i < profiles.Count;i++)
                { 
                    CsvRow row = new CsvRow(); 
                    string key = profiles.Keys.ElementAt(i);
                    row.Add(key.Replace("\n",""));
                    row.Add(profiles[key].totalMilliseconds.ToString());
                    row.Add(profiles[key].currentFPSAtTimeOfEvent.ToString());
                    row.Add(profiles[key].totalCalls.ToString());
                    row.Add(profiles[key].microProfilingSection.ToString());
                    string description = profiles[key].microProfilingSectionDesc;
                    if(description != null)
                    {
                         row.Add(description);
                    }
                    else
                    { 
                        row.Add("");
                    }
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region .cmu
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".cmu"))
        {
                // Key and value pairs; values use the current culture's number format, as the load
                // does.
                for(int i = 0;i < Cumulative.Count;i++)
                { 
                    CsvRow row = new CsvRow(); 
                    string key = Cumulative.Keys.ElementAt(i);
                    row.Add(key.Replace("\n",""));
                    row.Add(Cumulative[key].ToString());
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region .csi
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".csi"))
        {
                // Columns are tag, stack, source file and line, matching the .csi read in
                // LoadSpec.
                for(int i = 0;i < callStackInformation.Count;i++)
                { 
                    CsvRow row = new CsvRow(); 
                    //method;methodStack;methodSourceFile;methodSourceFileLineNumber
                    row.Add(callStackInformation[i].method);
                    // Commas become ';' and newlines become '~' here, and the load reverses this.
                    // Any ';' or '~' already in the text therefore comes back as a comma or a
                    // newline.
                    if(callStackInformation[i].methodStack != null)
                    {
                         row.Add(callStackInformation[i].methodStack.Replace(',', ';').Replace('\n', '~'));
                    }
                    else
                    { 
                        row.Add("");
                    }
                    if(callStackInformation[i].methodSourceFile!=null)
                    {
                        row.Add(callStackInformation[i].methodSourceFile.Replace(',', ';').Replace('\n','~'));
                    }
                    else
                    {
                        row.Add("");
                    }
                    row.Add(callStackInformation[i].methodSourceFileLineNumber.ToString());
                     
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region .cen
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".cen"))
        {
                // Column 0 is the constant Root, which LoadSpec skips; the other columns are
                // isRoot, isVisible, ItemID, key, ParentItemID and Timing.
                for(int i = 0;i < GetClassEntries().Count;i++)
                { 
                    CsvRow row = new CsvRow(); 
                    row.Add("Root");
                    row.Add(classEntries[i].isRoot.ToString());
                    row.Add(classEntries[i].isVisible.ToString());
                    row.Add(classEntries[i].ItemID.ToString());
                    string key = classEntries[i].key;
                    if(key!=null)
                    {
                       row.Add(key);
                    }
                    else
                    {
                        row.Add("");
                    }
                     int? parentItemID = classEntries[i].ParentItemID;
                     // A null ParentItemID is written as -1 and loads back as -1, not null.
                     if(parentItemID!=null)
                     {
                        row.Add(parentItemID.ToString());
                     }
                     else
                     {
                        row.Add("-1");
                     }
                     row.Add(classEntries[i].Timing.ToString());
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region .cty
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".cty"))
        {
                // Flattens every tag's per-second samples into one row each, led by the owning
                // tag, so LoadSpec can regroup them by key into ProfilePoint.complexType.
                for(int i = 0;i < profiles.Count;i++)
                { 
                    string key                             = profiles.Keys.ElementAt(i);
		            int j =0;
                    while (j < profiles[key].complexType.Count)
                    {
                        CsvRow row = new CsvRow(); 
                        row.Add(key.Replace("\n",""));
                        row.Add(profiles[key].complexType[j].currentFPS.ToString());
                        row.Add(profiles[key].complexType[j].totalMs.ToString());
                        string utcKey = profiles[key].complexType[j].UTCKey;
                        if(utcKey!=null)
                        {
                            row.Add(utcKey);
                        }
                        else
                        {
                            row.Add("");
                        }
                        writer.WriteRow(row);
                        j++;
                    }
                }
        }
        #endregion
        #region .fps
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".fps"))
        {
                // Columns are key, FPS, micro flag, description, call count and UTC key, the order
                // LoadSpec reads for .fps.
                for(int i = 0;i < profilesFPSTimeLine.Count;i++)
                { 
                    string key                     = profilesFPSTimeLine.Keys.ElementAt(i);
                    CsvRow row = new CsvRow(); 
                    row.Add(key.Replace("\n",""));
                    row.Add(profilesFPSTimeLine[key].currentFPS.ToString());
                    row.Add(profilesFPSTimeLine[key].microProfilingSection.ToString());
                    string description = profilesFPSTimeLine[key].microProfilingSectionDesc;
                    if(description!=null)
                    {
                        row.Add(description);
                    }
                    else
                    {
                        row.Add("");
                    }
                    row.Add(profilesFPSTimeLine[key].totalCalls.ToString());
                    string utcKey = profilesFPSTimeLine[key].UTCKey;
                    if(utcKey!=null)
                    {
                        row.Add(utcKey);
                    }
                    else
                    {
                        row.Add("");
                    }
                    
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region .pin
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".pin"))
        {
                // Type name and object count per row.
                for(int i = 0;i < profileInstances.Count;i++)
                { 
                    string key = profileInstances.Keys.ElementAt(i);
                    CsvRow row = new CsvRow(); 
                    row.Add(key.Replace("\n",""));
                    row.Add(profileInstances[key].ToString());
                    
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region .pfp
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".pfp"))
        {
                // Same column layout as .prf, for the FPS summary entries.
                for(int i = 0;i < profilesFPS.Count;i++)
                { 
                    string key = profilesFPS.Keys.ElementAt(i);
                    CsvRow row = new CsvRow(); 
                    row.Add(key.Replace("\n",""));
                    row.Add(profilesFPS[key].totalMilliseconds.ToString());
                    row.Add(profilesFPS[key].currentFPSAtTimeOfEvent.ToString());
                    row.Add(profilesFPS[key].totalCalls.ToString());
                    row.Add(profilesFPS[key].microProfilingSection.ToString());
                    string description = profilesFPS[key].microProfilingSectionDesc;
                    if(description != null)
                    {
                        row.Add(description);
                    }else { row.Add(""); }
                    writer.WriteRow(row);
                }
        }
        #endregion
        #region csv
        // Written last; its single cell is the timestamp that names every sibling file, and
        // LoadSpec reads nothing else from it.
        using (CsvFileWriter writer = new CsvFileWriter(filename.Replace(".csv","")+"_"+timestamp+".csv"))
        {
            CsvRow row = new CsvRow();
            row.Add(timestamp);
            
            writer.WriteRow(row);
            
        }
        #endregion
    }

    /// <summary>
    /// Logs the assembly's major.minor version and returns LoadSpec's result: false only when the
    /// index file yields no timestamp.
    /// </summary>
    public static bool Load(string filename)
    {
		Assembly assembly = Assembly.GetExecutingAssembly();
       
		FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
        
		string version = fileVersionInfo.FileMajorPart + "." + fileVersionInfo.FileMinorPart;
		Debug.Log("Loading file into Benchy version " + version);
		
		return LoadSpec(filename);
    }

    /// <summary>
    /// Rebuilds every collection from a session written by SaveSpec. Each sibling path is the index
    /// path with timestamp.csv removed and timestamp plus extension added, so out/T/run_T.csv gives
    /// out/T/run_T.cmu. The .cmu and .csi reads are wrapped so a failure leaves that collection
    /// empty, and .cen keeps the rows read before a failure. Later files are not wrapped, so their
    /// failures propagate with earlier collections already replaced. Cells that fail to parse fall
    /// back to 0, false, -1 or empty.
    /// </summary>
    private static bool LoadSpec(string filename)
    { 
        string timestamp = null;

        using (CsvFileReader reader = new CsvFileReader(filename))
        {
            CsvRow row = new CsvRow();
            // The timestamp is the first cell of the last row read; an index file with no rows
            // leaves it null and the load stops.
            while (reader.ReadRow(row))
            { 
                int i = 0;
				for (int j=0;j<row.Count;j++)
                {   
                        if (i == 0)
                        {
                           timestamp = row.ElementAt(j);
                        } 
                         
                    i++;
                }
            }
        }
        if(timestamp == null)
        {
            Debug.Log("File does not appear to be a valid bBnchy session");
            return false;
        }
        #region .cmu
        try{
        // The sibling path is built from the index path itself, so the index file must keep the
        // name SaveSpec gave it.
        using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".cmu"))
        {
                CsvRow row = new CsvRow();
                // Cleared in place, so references taken earlier see the loaded data, unless the
                // catch below replaces the dictionary.
                if(Cumulative==null)
                {
                    Cumulative = new Dictionary<string, double>();
                }
                else
                {
                    Cumulative.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string key = "";
                    double val = 0f;
                    for (int j=0;j<row.Count;j++)
                    {
                        if (i == 0)
                        {
                           key =  row.ElementAt(j);
                        }
                        else if(i == 1)
                        {
                            val = 0;
                            try {
                                     val =Convert.ToDouble(row.ElementAt(j));
                            } catch {}

                        }
                        i++;
                    }
                    // Dictionary.Add throws on a repeated key; here the catch then replaces
                    // Cumulative with an empty dictionary.
                    Cumulative.Add(key,val);
                }
        }
        } catch {Cumulative = new Dictionary<string, double>();}
        #endregion
        #region .csi
        try{
        using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".csi"))
        {
                CsvRow row = new CsvRow();
                 
                if(callStackInformation==null)
                {
                    callStackInformation = new List<CallStackInfo>();
                }
                else
                {
                    callStackInformation.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    CallStackInfo info = new CallStackInfo();
                    for (int j=0;j<row.Count;j++)
                    {
                        if (i == 0)
                        {
                           info.method =  row.ElementAt(j);
                        }
                        else if(i == 1)
                        {
                          // Reverses SaveSpec's encoding: ';' back to a comma and '~' back to a
                          // newline.
                          info.methodStack = row.ElementAt(j).Replace(';',',').Replace('~','\n');
                        }
                        else if(i == 2)
                        {
                          info.methodSourceFile = row.ElementAt(j).Replace(';',',').Replace('~','\n');
                        }
                        else if(i == 3)
                        {
                            // A line number that fails to parse stays 0, which is also what an
                            // unknown source line is saved as.
                            info.methodSourceFileLineNumber = 0;
                            try {
                                     info.methodSourceFileLineNumber =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        i++;
                    }
                    callStackInformation.Add(info);
                }
        }
        } catch {callStackInformation = new List<CallStackInfo>();}
        #endregion
        #region .cen
        try{
            // Replaced, not cleared, so lists obtained earlier from GetClassEntries keep the old
            // entries.
            classEntries = new List<ClassEntry>();
            using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".cen"))
            {
                CsvRow row = new CsvRow();
                 
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    ClassEntry info = new ClassEntry();
                    for (int j=0;j<row.Count;j++)
                    {
                        // Column 0, the Root marker, has no branch and is skipped.
                        if (i == 1)
                        {
                            info.isRoot = false;
                            try {
                                     info.isRoot =Convert.ToBoolean(row.ElementAt(j));
                            } catch {}
                        }
                        if (i == 2)
                        {
                            info.isVisible = false;
                            try {
                                     info.isVisible =Convert.ToBoolean(row.ElementAt(j));
                            } catch {}
                        }
                        if (i == 3)
                        {
                            info.ItemID = -1;
                            try {
                                     info.ItemID =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        if (i == 4)
                        {
                            info.key = "";
                            try {
                                     info.key =row.ElementAt(j);
                            } catch {}
                        }
                        if (i == 5)
                        {
                            // The -1 that SaveSpec writes for a missing parent stays -1 here
                            // instead of becoming null.
                            info.ParentItemID =-1; 
                            try {
                                     info.ParentItemID =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        if (i == 6)
                        {
                            info.Timing = 0;
                            try {
                                     info.Timing =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        
                        i++;
                    }
                    // Children are not rebuilt from ParentItemID; each entry gets an empty list.
                    info.ChildComments = new List<ClassEntry>();
                    classEntries.Add(info);
                }
            }
        } catch {}
        #endregion
        
        {
            #region .cty
            // .cty must be read before .prf, because each loaded ProfilePoint takes its samples
            // from this list by matching the parent key.
            List<ProfilePointComplexType> profilesCty;
            
            using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".cty"))
            {
                CsvRow row           = new CsvRow();  
			    profilesCty     = new List<ProfilePointComplexType>();
                while (reader.ReadRow(row))
                {
                    int i = 0; 
                    ProfilePointComplexType profile = new ProfilePointComplexType();  // dont add directly
                    for (int j=0;j<row.Count;j++)
                    {
                        
                        if (i == 0)
                        {
                            // Puts back the newline before '[' that SaveSpec removed, using the
                            // same transformation as the .prf key so the two match exactly.
                            profile.ProfilePointParentKey = row.ElementAt(j).Replace("[", "\n[");
                        }
                        if (i == 1)
                        {
                           profile.currentFPS = 0;
                            try {
                                     profile.currentFPS=Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                        }
                        if (i == 2)
                        {
                            profile.totalMs = 0;
                            try {
                                     profile.totalMs=Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                        }
                        if (i == 3)
                        {
                            profile.UTCKey =  "";
                            try {
                                     profile.UTCKey =row.ElementAt(j);
                            } catch {}
                        }
                        i++;
                    }
                    
                    profilesCty.Add(profile);
                }
            }
            #endregion
            #region .prf

                // Cleared in place; rows become ProfilePoints whose start time and accumulated
                // TimeSpan stay at their defaults.
                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".prf"))
            {
                CsvRow row           = new CsvRow();
                if(profiles==null)
                {
				    profiles          = new Dictionary<string, ProfilePoint>();
                }
                else
                {
                    profiles.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    ProfilePoint profile                  = new ProfilePoint();  
                    for (int j=0;j<row.Count;j++)
                    {
                        if (i == 0)
                        {
                            dictionaryKey =    row.ElementAt(j).Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile.totalMilliseconds = 0;
                            try {
                                     profile.totalMilliseconds =Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                            //totalMilliseconds  
                        }
                        else if(i == 2)
                        {
                            profile.currentFPSAtTimeOfEvent = 0;
                            try {
                                     profile.currentFPSAtTimeOfEvent =Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                        }
                        else if(i == 3)
                        {
                            profile.totalCalls = 0;
                            try {
                                     profile.totalCalls =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        else if(i == 4)
                        { 
                            profile.microProfilingSection = false;
                            try {
                                     profile.microProfilingSection =Convert.ToBoolean(row.ElementAt(j));
                            } catch {}
                        }
                        else if(i == 5)
                        { 
                            profile.microProfilingSectionDesc = (row.ElementAt(j));
                        }

                        // Runs for every cell but always with the key set by column 0, so the
                        // result is the same each time. A row with no cells leaves complexType
                        // null.
                        profile.complexType =profilesCty.Where(p => p.ProfilePointParentKey == dictionaryKey).ToList();
                        i++;
                    }
                    // Add throws on a repeated tag and this block has no catch, so a duplicate
                    // stops the load with later files unread.
                    profiles.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .pfp

                // Same columns as .prf, but FPS summary entries never carry samples, so
                // complexType is left null.
                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".pfp"))
            {
                CsvRow row           = new CsvRow(); 
                if(profilesFPS==null)
                {
				    profilesFPS          = new Dictionary<string, ProfilePoint>();
                }
                else
                {
                    profilesFPS.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    ProfilePoint profile                  = new ProfilePoint();  
                    for (int j=0;j<row.Count;j++)
                    {
                        if (i == 0)
                        {
                            dictionaryKey =    row.ElementAt(j).Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile.totalMilliseconds = 0;
                            try {
                                     profile.totalMilliseconds =Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                            //totalMilliseconds  
                        }
                        else if(i == 2)
                        {
                            profile.currentFPSAtTimeOfEvent = 0;
                            try {
                                     profile.currentFPSAtTimeOfEvent =Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                        }
                        else if(i == 3)
                        {
                            profile.totalCalls = 0;
                            try {
                                     profile.totalCalls =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        else if(i == 4)
                        { 
                            profile.microProfilingSection = false;
                            try {
                                     profile.microProfilingSection =Convert.ToBoolean(row.ElementAt(j));
                            } catch {}
                        }
                        else if(i == 5)
                        { 
                            profile.microProfilingSectionDesc = (row.ElementAt(j));
                        }
                        profile.complexType = null;
                        i++;
                    }
                    profilesFPS.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .fps
                // Timeline snapshots; the key gets the same '[' newline treatment, and the UTC key
                // comes from column 5.
                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".fps"))
            {
                CsvRow row           = new CsvRow();
                if(profilesFPSTimeLine==null)
                {
				    profilesFPSTimeLine  = new Dictionary<string, ProfileFPSTimeLine>(); 
                }
                else
                {
                    profilesFPSTimeLine.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    ProfileFPSTimeLine profile                  = new ProfileFPSTimeLine();  
                    for (int j=0;j<row.Count;j++)
                    {
                        if (i == 0)
                        {
                           dictionaryKey =    row.ElementAt(j).Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile.currentFPS = 0;
                            try {
                                     profile.currentFPS =Convert.ToDouble(row.ElementAt(j));
                            } catch {}
                        }
                        else if (i == 2)
                        {
                            profile.microProfilingSection =false ;
                            try {
                                     profile.microProfilingSection = Convert.ToBoolean(row.ElementAt(j));
                            } catch {}
                        }
                        else if (i == 3)
                        {
                            profile.microProfilingSectionDesc =row.ElementAt(j)  ;
                        }
                        else if (i == 4)
                        {
                            profile.totalCalls=0;
                            try {
                                     profile.totalCalls = Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        else if (i == 5)
                        {
                            profile.UTCKey =  "";
                            try {
                                     profile.UTCKey =row.ElementAt(j);
                            } catch {}
                        }
                        
                      
                        i++;
                    }
 
                    profilesFPSTimeLine.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .pin
                // Object counts per type; a count that fails to parse stays 0.
                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".pin"))
            {
                CsvRow row           = new CsvRow();
                if(profileInstances==null)
                {
				    profileInstances  = new Dictionary<string, int>(); 
                }
                else
                {
                    profileInstances.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    // The per-type count for the row, 0 until column 1 parses.
                    int profile                  = 0;  
                    for (int j=0;j<row.Count;j++)
                    {
                        if (i == 0)
                        {
                           dictionaryKey =    row.ElementAt(j).Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile = 0;
                            try {
                                     profile =Convert.ToInt32(row.ElementAt(j));
                            } catch {}
                        }
                        
                      
                        i++;
                    }
 
                    profileInstances.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .gen
        // Overwrites the live FPS and memory figures. Afterwards, peak memory and the FPS extremes
        // only move past these values, while current memory and the average are replaced by Update
        // and TrackFPS.
        using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".gen"))
        {
            CsvRow row           = new CsvRow(); 
            
            while (reader.ReadRow(row))
            { 
                int i = 0;
                for (int j=0;j<row.Count;j++)
                {
                    if (i == 0)
                    {
                        highestFPS = 0;
                        try {
                                    highestFPS =Convert.ToDouble(row.ElementAt(j));
                        } catch {}
                    }
                    else if (i == 1)
                    {
                        averageFPS = 0;
                        try {
                                averageFPS =Convert.ToDouble(row.ElementAt(j));
                        } catch {}
                    }
                    else if(i == 2)
                    {
                        lowestFPS = 0;
                        try {
                                lowestFPS =Convert.ToDouble(row.ElementAt(j));
                        } catch {}
                    }
                    else if(i == 3)
                    {
                        memoryalloc = 0;
                        try {
                                memoryalloc =Convert.ToInt32(row.ElementAt(j));
                        } catch {}
                    }
                    else if(i == 4)
                    {
                        peakmemoryalloc = 0;
                        try {
                                peakmemoryalloc =Convert.ToInt32(row.ElementAt(j));
                        } catch {}
                    }
                    i++;
                }
                 
            }
        }
        #endregion
        // LastRun reports when the index file was created, not when it was loaded.
        LastRun = File.GetCreationTime(filename);
        return true;
        }
    }
    
    /// <summary>
    /// Reads the same session layout as LoadSpec, iterating cells with foreach, but only the .cty,
    /// .prf, .pfp, .fps, .pin and .gen files. None of these reads is guarded, so a missing file or
    /// a repeated key propagates. The null-timestamp check comes only after every file has been
    /// read.
    /// </summary>
    private static bool LoadOneSixSpec(string filename)
    { 
        string timestamp = null;

        using (CsvFileReader reader = new CsvFileReader(filename))
        {
            CsvRow row = new CsvRow();
            while (reader.ReadRow(row))
            { 
                int i = 0;
				// As in LoadSpec, the first cell of the last row becomes the timestamp.
				foreach(string s in row){   
                        if (i == 0)
                        {
                           timestamp = s;
                        } 
                         
                    i++;
                }
            }
        }
        {
            #region .cty
            List<ProfilePointComplexType> profilesCty;
            
            using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".cty"))
            {
                CsvRow row           = new CsvRow();  
			    profilesCty     = new List<ProfilePointComplexType>();
                while (reader.ReadRow(row))
                {
                    int i = 0; 
                    ProfilePointComplexType profile = new ProfilePointComplexType();  // dont add directly
                    foreach(string s in row){
                        if (i == 0)
                        {
                            profile.ProfilePointParentKey = s.Replace("[", "\n[");
                        }
                        if (i == 1)
                        {
                           profile.currentFPS = 0;
                            try {
                                     profile.currentFPS=Convert.ToDouble(s);
                            } catch {}
                        }
                        if (i == 2)
                        {
                            profile.totalMs = 0;
                            try {
                                     profile.totalMs=Convert.ToDouble(s);
                            } catch {}
                        }
                        if (i == 3)
                        {
                            profile.UTCKey =  "";
                            try {
                                     profile.UTCKey =s;
                            } catch {}
                        }
                        i++;
                    }
                    
                    profilesCty.Add(profile);
                }
            }
            #endregion
            #region .prf

                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".prf"))
            {
                CsvRow row           = new CsvRow();
                if(profiles==null)
                {
				    profiles          = new Dictionary<string, ProfilePoint>();
                }
                else
                {
                    profiles.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    ProfilePoint profile                  = new ProfilePoint();  
                    foreach(string s in row) {
                        if (i == 0)
                        {
                            dictionaryKey =    s.Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile.totalMilliseconds = 0;
                            try {
                                     profile.totalMilliseconds =Convert.ToDouble(s);
                            } catch {}
                            //totalMilliseconds  
                        }
                        else if(i == 2)
                        {
                            profile.currentFPSAtTimeOfEvent = 0;
                            try {
                                     profile.currentFPSAtTimeOfEvent =Convert.ToDouble(s);
                            } catch {}
                        }
                        else if(i == 3)
                        {
                            profile.totalCalls = 0;
                            try {
                                     profile.totalCalls =Convert.ToInt32(s);
                            } catch {}
                        }
                        else if(i == 4)
                        { 
                            profile.microProfilingSection = false;
                            try {
                                     profile.microProfilingSection =Convert.ToBoolean(s);
                            } catch {}
                        }
                        else if(i == 5)
                        { 
                            profile.microProfilingSectionDesc = (s);
                        }

                        // Gathers the .cty samples whose restored parent key equals this row's
                        // key; a row with no cells leaves complexType null.
                        profile.complexType =profilesCty.Where(p => p.ProfilePointParentKey == dictionaryKey).ToList();
                        i++;
                    }
                    profiles.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .pfp

                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".pfp"))
            {
                CsvRow row           = new CsvRow(); 
                if(profilesFPS==null)
                {
				    profilesFPS          = new Dictionary<string, ProfilePoint>();
                }
                else
                {
                    profilesFPS.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    ProfilePoint profile                  = new ProfilePoint();  
                    foreach(string s in row){
                        if (i == 0)
                        {
                            dictionaryKey =    s.Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile.totalMilliseconds = 0;
                            try {
                                     profile.totalMilliseconds =Convert.ToDouble(s);
                            } catch {}
                            //totalMilliseconds  
                        }
                        else if(i == 2)
                        {
                            profile.currentFPSAtTimeOfEvent = 0;
                            try {
                                     profile.currentFPSAtTimeOfEvent =Convert.ToDouble(s);
                            } catch {}
                        }
                        else if(i == 3)
                        {
                            profile.totalCalls = 0;
                            try {
                                     profile.totalCalls =Convert.ToInt32(s);
                            } catch {}
                        }
                        else if(i == 4)
                        { 
                            profile.microProfilingSection = false;
                            try {
                                     profile.microProfilingSection =Convert.ToBoolean(s);
                            } catch {}
                        }
                        else if(i == 5)
                        { 
                            profile.microProfilingSectionDesc = (s);
                        }
                        profile.complexType = null;
                        i++;
                    }
                    profilesFPS.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .fps
                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".fps"))
            {
                CsvRow row           = new CsvRow();
                if(profilesFPSTimeLine==null)
                {
				    profilesFPSTimeLine  = new Dictionary<string, ProfileFPSTimeLine>(); 
                }
                else
                {
                    profilesFPSTimeLine.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    ProfileFPSTimeLine profile                  = new ProfileFPSTimeLine();  
                    foreach(string s in row){
                        if (i == 0)
                        {
                           dictionaryKey =    s.Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile.currentFPS = 0;
                            try {
                                     profile.currentFPS =Convert.ToDouble(s);
                            } catch {}
                        }
                        else if (i == 2)
                        {
                            profile.microProfilingSection =false ;
                            try {
                                     profile.microProfilingSection = Convert.ToBoolean(s);
                            } catch {}
                        }
                        else if (i == 3)
                        {
                            profile.microProfilingSectionDesc =s  ;
                        }
                        else if (i == 4)
                        {
                            profile.totalCalls=0;
                            try {
                                     profile.totalCalls = Convert.ToInt32(s);
                            } catch {}
                        }
                        else if (i == 4)
                        {
                            profile.UTCKey =  "";
                            try {
                                     profile.UTCKey =s;
                            } catch {}
                        }
                        
                      
                        i++;
                    }
 
                    profilesFPSTimeLine.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .pin
                using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".pin"))
            {
                CsvRow row           = new CsvRow();
                if(profileInstances==null)
                {
				    profileInstances  = new Dictionary<string, int>(); 
                }
                else
                {
                    profileInstances.Clear();
                }
                while (reader.ReadRow(row))
                {
                    int i = 0;
                    string dictionaryKey             = "";
                    int profile                  = 0;  
                    foreach(string s in row){
                        if (i == 0)
                        {
                           dictionaryKey =    s.Replace("[", "\n[");
                        }
                        else if (i == 1)
                        {
                            profile = 0;
                            try {
                                     profile =Convert.ToInt32(s);
                            } catch {}
                        }
                        
                      
                        i++;
                    }
 
                    profileInstances.Add(dictionaryKey,profile);
                }
            }
        #endregion
        #region .gen
        // Restores the FPS extremes, average and memory figures in the column order SaveSpec
        // writes.
        using (CsvFileReader reader = new CsvFileReader(filename.Replace(timestamp+".csv","")+timestamp+".gen"))
        {
            CsvRow row           = new CsvRow(); 
            
            while (reader.ReadRow(row))
            { 
                int i = 0;
                foreach(string s in row){
                    if (i == 0)
                    {
                        highestFPS = 0;
                        try {
                                    highestFPS =Convert.ToDouble(s);
                        } catch {}
                    }
                    else if (i == 1)
                    {
                        averageFPS = 0;
                        try {
                                averageFPS =Convert.ToDouble(s);
                        } catch {}
                    }
                    else if(i == 2)
                    {
                        lowestFPS = 0;
                        try {
                                lowestFPS =Convert.ToDouble(s);
                        } catch {}
                    }
                    else if(i == 3)
                    {
                        memoryalloc = 0;
                        try {
                                memoryalloc =Convert.ToInt32(s);
                        } catch {}
                    }
                    else if(i == 4)
                    {
                        peakmemoryalloc = 0;
                        try {
                                peakmemoryalloc =Convert.ToInt32(s);
                        } catch {}
                    }
                    i++;
                }
                 
            }
        }
        #endregion
        // Reached only after every file has been read, so a null timestamp still returns false
        // once the reads complete.
        if(timestamp == null)
        {
            Debug.Log("File does not appear to be a valid bBnchy session");
            return false;
        }
        return true;
        }
    }
    /// <summary>
    /// These getters return the live collections, not copies, so callers see and can change the
    /// shared state. A load or Start that replaces a collection leaves older references on the
    /// previous one.
    /// </summary>
    public static Dictionary<string, ProfilePoint> GetProfile
    {
        get{return profiles;}
    }
    public static Dictionary<string, ProfileFPSTimeLine> GetProfileFPSTimeLine {
        get { return profilesFPSTimeLine; } } 
    public static Dictionary<string, int> GetProfileInstances {
        get { return profileInstances; } }
    public static List<CallStackInfo> GetCallStackInformation {
        get { return callStackInformation; } }
    public static Dictionary<string, ProfilePoint> GetProfileFPS
    { 
        get{return profilesFPS;}
    }
    public static double GetAverageFPS
    {
        get{return averageFPS;}
    }
    public static double GetLowestFPS
    {
        get{return lowestFPS;}
    }
    public static double GetHighestFPS
    {
        get{return highestFPS;}
    }
    public static double GetCurrentFPS
    {
        get{return currentFPS;}
    }
    /// <summary>
    /// Returns the int byte count widened to double; the same holds for the peak below.
    /// </summary>
    public static double GetMemoryAlloc
    {
        get{return memoryalloc;}
    }
    public static double GetPeakMemoryAlloc
    {
        get{return peakmemoryalloc;}
    }
   public static DateTime GetLastRun
    {
        get{return LastRun;}
    }
    /// <summary>
    /// Set true by every BeginInjected and false by Start and on quit.
    /// </summary>
    public static bool _IsRunning;
     
    public static bool IsRunning {
        get { return _IsRunning; }
        set { _IsRunning = value; }
    } 
    /// <summary>
    /// TrackFPS returns at once unless this is true.
    /// </summary>
    public static bool isPaused = false;
    public static bool clearFPSTrace = false;
   
  
    /// <summary>
    /// Node of the method tree. ItemID is a string hash for a method and its caller, ParentItemID
    /// is the hash its parent entry would carry, and key is the profiling tag.
    /// </summary>
    public class ClassEntry
    {
        public ClassEntry(){}

        public bool isRoot { get; set; }
        public string key { get; set; }
        public int Timing { get; set; }
        public int ItemID { get; set; }
        public bool isVisible { get; set; }
        public int? ParentItemID { get; set; }
        public List<ClassEntry> ChildComments { get; set; }
    }
    
    
    
    /// <summary>
    /// One per-second sample of a tag. UTCKey names the second as H, then mm, then ss, and
    /// ProfilePointParentKey is the owning tag, which is used to regroup samples on load.
    /// </summary>
    public class ProfilePointComplexType{
        public string ProfilePointParentKey;
        public Stopwatch swObj; 
        public double totalMs;
        public double currentFPS;
        public string UTCKey;
        public bool Matched;
    }
    
    /// <summary>
    /// methodStack may hold several distinct stacks for one tag, separated by a line of
    /// underscores.
    /// </summary>
    public struct CallStackInfo{
        public string method;
        public string methodStack;
        public string methodSourceFile;
        public int  methodSourceFileLineNumber;
    }
    
    /// <summary>
    /// Snapshot stored by TrackFPS while tracing, keyed by its UTCKey.
    /// </summary>
    public struct ProfileFPSTimeLine{
        public int totalCalls;
        public double currentFPS;
        public bool microProfilingSection;
        public string microProfilingSectionDesc;
        public string UTCKey;
    }
    
    
    /// <summary>
    /// Held by value in the dictionaries, so every change must be stored back. totalTime_ adds up
    /// wall time between Begin and End, totalMilliseconds mirrors it, and lastRecordedDT is the
    /// latest Begin. complexType is a list reference, so samples changed through a copy are seen by
    /// the stored value.
    /// </summary>
    public struct ProfilePoint
    {
        public DateTime lastRecordedDT;
        public TimeSpan  totalTime_;
        public double totalMilliseconds;
        public double currentFPSAtTimeOfEvent;
        public int totalCalls;
        public double percentile;
        public double methodExecutionAverage;
        public double methodExecutionCumulative;
        public bool microProfilingSection;
        public string microProfilingSectionDesc;
        public List<ProfilePointComplexType> complexType;
        public string frame;
    }
    

    /// <summary>
    /// Unity calls this once before the first Update. It replaces the instance and call-stack
    /// collections, clears the other profiling dictionaries and restarts the shared stopwatch, so
    /// data profiled or loaded earlier is dropped. classEntries and Cumulative are left as they
    /// are.
    /// </summary>
    public void Start()
    {
            profileInstances   = new Dictionary<string, int>(); 
			callStackInformation = new List<CallStackInfo>();
            sw                 = new Stopwatch(); 
            
            _IsRunning         = false;
            profiles.Clear();
            profilesFPS.Clear();
            profilesFPSTimeLine.Clear();
            profileInstances.Clear();
            callStackInformation.Clear();
            sw.Reset();
            sw.Start();
            IdFPSTimeLine=0;
            
    }
 
    /// <summary>
    /// Averages instantaneous FPS over windows of updateInterval seconds: each frame adds 1/delta
    /// to accum, and when timeleft runs out, fps becomes accum/frames. Frame deltas of 0.010 s and
    /// 0.020 s add 100 and 50, so fps is 75 if the window closes there.
    /// </summary>
    public void Update()
    {
        if (RunFPSTests)
        {
 			 
           frames++;
           // realtimeSinceStartup keeps running when Time.timeScale is changed, so the FPS
           // measures real frame times.
           float newtime = Time.realtimeSinceStartup;
           double deltatime = newtime - lastSample;
           lastSample = newtime;

           timeleft -= deltatime;
           accum    += (1/deltatime);
           // Timing is kept per frame, but the average is only recomputed once per window.
           if (timeleft <= 0.0)
           { 
               //update after a second ones as to not hinder performance  
                fps      = accum / frames;
                // The new window starts at a full updateInterval, one second by default.
                timeleft = updateInterval;
                accum    = 0.0;
                frames   = 0;
                gotIntervals++;
            }
 
            // TrackFPS runs before currentFPS is updated, so it sees the value from the previous
            // frame.
            TrackFPS(Benchy.GetCurrentFPS,true);

            
            
            currentFPS = fps;
           
        }
        if(RecordMemoryFootprint)
        {
            // GC.GetTotalMemory(false) reports the managed bytes currently thought allocated
            // without forcing a collection.
            memoryalloc                         = (int)GC.GetTotalMemory(false);

            // Keeps the larger of the new reading and the stored peak, so the peak never drops
            // until a load or a restart.
            peakmemoryalloc                     = memoryalloc <= peakmemoryalloc ? peakmemoryalloc : memoryalloc;
            
        }
    }
    /// <summary>
    /// Walks the stack from the innermost frame and returns the first method outside Benchy and the
    /// BenchyInject namespace, or null if every frame is inside them.
    /// </summary>
    public static MethodBase GetParentMethod()
    {
        StackTrace stackTrace = new StackTrace(fNeedFileInfo: true);
        for (int i = 0; i < stackTrace.FrameCount; i++)
        {
            var stackMethod = stackTrace.GetFrame(index: i);
            if (IsMethodToBeIncluded(stackMethod))
            { 
                return stackMethod.GetMethod();
            }
        }
        return null;
    }
    /// <summary>
    /// Formats each frame outside Benchy and BenchyInject, innermost first, one per line through
    /// MethodCallLog. File and line come only from the first such frame and only when it has a file
    /// name; otherwise they stay empty and 0. The returned string is the same text as
    /// methodStackTrace.
    /// </summary>
    public static string CurrentStackCustomizedLog(out string methodStackTrace, out string methodSourceFile, out int methodSourceFileLineNumber)
    {
        methodStackTrace         = "";
        methodSourceFile         = "";
        methodSourceFileLineNumber= 0;
        var method = new StringBuilder();
        StackTrace stackTrace = new StackTrace(fNeedFileInfo: true);
        int cnt = 0;
        for (int i = 0; i < stackTrace.FrameCount; i++)
        {
            var stackMethod = stackTrace.GetFrame(index: i);
            if (IsMethodToBeIncluded(stackMethod))
            {
 
                method.AppendLine(MethodCallLog(stackMethod));
                if(cnt == 0)
                {
                    var filepath = stackMethod.GetFileName();
                    if (!string.IsNullOrEmpty(filepath))
                    {    
                       methodSourceFile          = filepath;
                       methodSourceFileLineNumber= stackMethod.GetFileLineNumber();
                    }
                }
                cnt++;
            }
        }
        methodStackTrace  = method.ToString();
        return                   methodStackTrace;
    }
    /// <summary>
    /// Excludes frames whose method is declared on Benchy or on any type in the BenchyInject
    /// namespace, so stack logs begin at the profiled code.
    /// </summary>
    private static bool IsMethodToBeIncluded(StackFrame p_StackMethod)
    {
        var methodCallInfo  = p_StackMethod.GetMethod();
        // checking if the method type is Benchy or Benchy is belongs to "BenchyInject" namespace
        if (methodCallInfo.DeclaringType == typeof(Benchy) || methodCallInfo.DeclaringType.Namespace == "BenchyInject")
        {
            return false;
        }
        return true;
    }
    private static string MethodCallLog(StackFrame p_MethodCall)
    {
        var stringBuilder   = new StringBuilder();
        var methodCallInfo  = p_MethodCall.GetMethod();

        stringBuilder.Append(methodCallInfo.DeclaringType.ToString());
        stringBuilder.Append(".");
        stringBuilder.Append(p_MethodCall.GetMethod().Name);
        ParameterInfo[] parameters = methodCallInfo.GetParameters();
        stringBuilder.Append("(");
        for (int i = 0; i < parameters.Length; i++)
        {
           if (i > 0)
            {
                stringBuilder.Append(", ");
            }
            var paramInfo = parameters[i];
            stringBuilder.Append(paramInfo.ParameterType.Name);
            stringBuilder.Append(" ");
            stringBuilder.Append(paramInfo.Name);
        }
        stringBuilder.Append(")");

        var filepath = p_MethodCall.GetFileName();
        if (!string.IsNullOrEmpty(filepath))
        {
            stringBuilder.Append(" in ");
            stringBuilder.Append(filepath);
            stringBuilder.Append(": line ");
            stringBuilder.Append(p_MethodCall.GetFileLineNumber().ToString());
            

        }
     

        return stringBuilder.ToString();
    }
        
    
    /// <summary>
    /// Starts timing the method that called Begin: one frame up is that method, whose name and
    /// declaring type name form the tag. A non-empty microSection replaces the method name with
    /// microSection plus (mp), so several sections in one method get separate tags. End must be
    /// called from the same method with the same microSection; otherwise the tags differ and End is
    /// ignored.
    /// </summary>
    public static void Begin(string microSection = "")
    { 
        // skipFrames 1 skips Begin itself, leaving the method being profiled.
        var methodBase      = new StackFrame(skipFrames: 1, fNeedFileInfo: false).GetMethod();
        string methodName   = methodBase.Name; 
        var className       = methodBase.DeclaringType.Name ;  
       
        if(microSection == string.Empty)
        { 
            Benchy.BeginInjected(methodName,className);
        }
        else
        { 
            //Create a tag specific to microsection
            Benchy.BeginInjected(microSection+" (mp)",className);
        }
    }
    /// <summary>
    /// Form for code without a class name: className Static gives tags that start with Static.
    /// Going through this overload adds one frame, the same depth BeginInjected expects when Begin
    /// is the caller.
    /// </summary>
    public static void BeginInjected(string methodName)
    {
        BeginInjected(methodName,"Static");
    }
    /// <summary>
    /// Counterpart of the single-argument BeginInjected; it adds the same one frame, so the caller
    /// lookup matches.
    /// </summary>
    public static void EndInjected(string methodName)
    { 
        EndInjected(methodName,"Static");
    }
    /// <summary>
    /// Closes the span opened by the Begin with the same microSection, rebuilding the tag from the
    /// calling method one frame up.
    /// </summary>
    public static void End(string microSection = "")
    {
        var methodBase      = new StackFrame(skipFrames: 1, fNeedFileInfo: false).GetMethod();
        string methodName   = methodBase.Name; 
        var className       = methodBase.DeclaringType.Name ;  

        if(microSection == string.Empty)
        { 
            Benchy.EndInjected(methodName,className);
        }
        else
        { 
            //Create a tag specific to microsection
            Benchy.EndInjected(microSection+" (mp)",className);
        }
    }
    /// <summary>
    /// Returns the file name without extension of the first frame outside Benchy and BenchyInject;
    /// empty when that frame has no file information.
    /// </summary>
    public static string Context()
    { 
        string methodStackTrace         = "";
        string                   filepath         = "";
        int      methodSourceFileLineNumber= 0;
        Benchy.CurrentStackCustomizedLog(out methodStackTrace,out filepath, out methodSourceFileLineNumber);
        //This gives the injected class
        return System.IO.Path.GetFileNameWithoutExtension(filepath);
        
    }
    /// <summary>
    /// Frame depths here assume one wrapper frame (Begin or the single-argument overload) between
    /// the profiled method and this one, so frame 2 is the profiled method and frame 3 its caller.
    /// Each call stores the call stack under the tag, adds a tree entry if its ItemID is new, and
    /// sets the tag's start time and per-second sample. callStackInformation and the stopwatch must
    /// already exist from Start, Reset or a load.
    /// </summary>
    public static void BeginInjected(string methodName,string className)
    {
        _IsRunning = true;

        var methodBase                  = new StackFrame(skipFrames: 2).GetMethod();
        var callingMethod               = new StackFrame(skipFrames: 3).GetMethod();
        // The Debug.Log calls guarded by this filter fire only for a methodName equal to it, which
        // with an empty filter means an empty methodName.
        string filter                   = "";
        if(methodName == filter)
        {
            Debug.Log(methodBase.Name + " p "+ callingMethod.Name + " c " + callingMethod.DeclaringType.Name);
        }
        string thisMethodName = "";
        string parentMethodName = "";
        try{
            thisMethodName                  = methodBase.Name;
            if(callingMethod != null)
            {
                parentMethodName            = callingMethod.Name ;
            }
        }
        catch(Exception ex)
        { 
             Debug.LogError(ex.Message);
        }
        string methodStackTrace         = "";
        string                   filepath         = "";
        int      methodSourceFileLineNumber= 0;
    
        CurrentStackCustomizedLog(out methodStackTrace,out filepath, out methodSourceFileLineNumber);
        
        
        if(methodName == filter)
        {
            Debug.Log(methodStackTrace);
        }
        // Overwritten by the Split form below, which cannot throw for a non-null className because
        // Split always returns at least one element. The tag therefore uses the last
        // space-separated word of className with parentheses removed: Foo (Bar) with Update gives
        // Bar.Update.
        var tag         = string.Format("{0}.{1}",className.Replace(" (",">>>").Replace(")",""),methodName) ;
        string[] split = className.Split(' ');
        try{
             tag = string.Format("{0}.{1}",split[split.Length-1].Replace("(","").Replace(")",""),methodName) ;
        }catch{}
        if(callingMethod != null)
        {
            // The caller suffix keeps calls of one method from different callers apart, as in
            // Bar.Update ( Child of: Game.Tick ).
            tag     += " ( Child of: "+ callingMethod.DeclaringType.Name +"."+ callingMethod.Name +" )";
        }
        if(methodName == filter)
        {
            Debug.Log(tag);
        }
        
        //This area must use the declaring type to resolve
        if(callStackInformation.Where(p=> p.method == tag ).Any())
        {
            CallStackInfo info = callStackInformation.Where(p=> p.method == tag ).FirstOrDefault();
            if(!info.methodStack.Contains(methodStackTrace))
            {
                info.methodStack =  info.methodStack +"\n_______________\n"+methodStackTrace;
                callStackInformation[callStackInformation.FindIndex(p=> p.method == tag )] = info;
            }
        }  
        else{
            CallStackInfo info;
            info.method                    = tag;
            info.methodStack               = methodStackTrace;
            info.methodSourceFile          = filepath;
            info.methodSourceFileLineNumber= methodSourceFileLineNumber;
            callStackInformation.Add(info);
        }
        
        

        try {
                classEntries      = GetClassEntries();
                ClassEntry classEntry = new ClassEntry( );
   
                classEntry.key           = tag;
    
                // Without a caller, ItemID hashes type and method, adding methodName when that
                // contains an underscore. With a caller, the usual case, a branch below replaces
                // it with type, method and caller, plus methodName for micro sections, so sections
                // within one method stay distinct.
                if(!methodName.Contains("_"))
                {
                    classEntry.ItemID   = (methodBase.DeclaringType.Name+methodBase.Name).GetHashCode();
                }
                else{
                    classEntry.ItemID   = (methodBase.DeclaringType.Name+methodBase.Name+methodName).GetHashCode();
                }
    
                if (callingMethod!=null && !methodName.Contains("(mp)") ) { 
                    classEntry.ItemID = (methodBase.DeclaringType.Name + methodBase.Name + callingMethod.DeclaringType.Name + callingMethod.Name).GetHashCode();
                } else if (callingMethod != null && methodName.Contains("(mp)")) { 
                    classEntry.ItemID = (methodBase.DeclaringType.Name +
                        methodBase.Name + callingMethod.DeclaringType.Name + callingMethod.Name+ methodName).GetHashCode();
                }
                // Millisecond part of the local clock, 0 to 999, not a duration.
                classEntry.Timing = System.DateTime.Now.Millisecond;
                 
                try
                {  
                    // Starts as the hash of the caller alone, then, when a grandcaller exists, of
                    // caller plus grandcaller. That string is exactly what the caller's own entry
                    // hashes for its ItemID when it is profiled without a micro section, which
                    // links child to parent. A null caller throws here, and the catch leaves the
                    // parent null.
                    classEntry.ParentItemID = (callingMethod.DeclaringType.Name + callingMethod.Name).GetHashCode();
                    try{
                            
                            // Frame 4 is one step above the caller, counted from this method with
                            // the same wrapper assumption.
                            var callingCallingMethod  = new StackFrame(skipFrames: 4).GetMethod();
                            if (callingCallingMethod != null)
                            { 
                                classEntry.ParentItemID = (callingMethod.DeclaringType.Name + callingMethod.Name + callingCallingMethod.DeclaringType.Name + callingCallingMethod.Name).GetHashCode();
                                if(methodName == filter)
                                {
                                    Debug.Log("PP");
                                }
                            }
                        }catch{}
                    if(methodName == filter)
                    {
                        Debug.Log(classEntry.ParentItemID);
                    }
                }
                catch
                {
                    classEntry.ParentItemID =null;
                }
                
                // The first entry with a given ItemID wins; later calls with the same hash add
                // nothing, so Timing and ParentItemID reflect the first call.
                if(!classEntries.Where(c=>c.ItemID== classEntry.ItemID ).Any())
                {
                    classEntries.Add(classEntry);
                    if(methodName == filter)
                    {
                        Debug.Log(classEntry.key);
                    }
                }
        }catch(Exception ex)
        {
                    Debug.LogError(ex.Message);
        }
        
        ProfilePoint currentProfile;  
        
        // A missing tag yields a default ProfilePoint with zero totals and no sample list.
        profiles.TryGetValue(tag, out currentProfile);
        // Start of this call's span. EndInjected measures from it, so a nested Begin on the same
        // tag moves the start.
        currentProfile.lastRecordedDT                = DateTime.UtcNow;
        currentProfile.microProfilingSection         = false;
        if (currentProfile.complexType == null)
        {
            currentProfile.complexType=  new List<ProfilePointComplexType>();
        }
        var entryObj                                 = new ProfilePointComplexType();
        entryObj.ProfilePointParentKey               = tag;
        entryObj.currentFPS                          = currentFPS ; 
        if(cycleHertz == 0 ){cycleHertz = 1;}
        // With cycleHertz 1, the multiply and divide by 100 cancel and 19800 is subtracted: 25000
        // ms on the shared stopwatch gives 5200, and anything under 19800 is clamped to 0 below.
        // The stopwatch is reset by TrackFPS snapshots, so the value depends on when the last one
        // was taken.
        entryObj.totalMs                             = (sw.Elapsed.TotalMilliseconds  * (100/cycleHertz)) / (100/cycleHertz) - (20000/cycleHertz-200) ;
        if(entryObj.totalMs<0){entryObj.totalMs=0;}
        // Stopwatch.Start has no effect while it is running; it resumes timing here after Reset
        // has stopped it.
        sw.Start();
        if (RunFPSTests)
        {
            
            TrackFPS(Benchy.GetCurrentFPS,false);
            
        }
        // The hour is not padded: 9:05:07 UTC gives 90507 and 13:05:07 gives 130507. The same key
        // repeats every day.
        entryObj.UTCKey                              = string.Format(
                                                    "{0}{1}{2}" , 
                                                    DateTime.UtcNow.Hour.ToString(),
                                                    DateTime.UtcNow.Minute.ToString("00"),
                                                    DateTime.UtcNow.Second.ToString("00")
                                                   );
        entryObj.currentFPS= Benchy.GetCurrentFPS;
        currentProfile.currentFPSAtTimeOfEvent       =Benchy.GetCurrentFPS;
        
 
        // At most one sample per tag per UTC second; later calls in that second reuse the first
        // sample.
        if(!currentProfile.complexType.Where(p=>p.UTCKey ==entryObj.UTCKey && p.ProfilePointParentKey == tag ).Any())
        {
            currentProfile.complexType.Add(entryObj);
        }   
 
        int currentCount = currentProfile.complexType.Count;
        // Caps the list at 26*(100/cycleHertz) samples, 2600 at the default. Adding one and then
        // dropping the oldest keeps the count at the cap.
        if(currentCount > 26*(100/cycleHertz) )
        {
            currentProfile.complexType[0].swObj = null;
            currentProfile.complexType.RemoveAt(0);
        }
        // Stores the struct copy back, since TryGetValue returned a copy.
        profiles[tag]                                = currentProfile;
        
    }

    /// <summary>
    /// Closes a span opened by BeginInjected. It rebuilds the tag from the same className,
    /// methodName and frame-3 caller, so it must be reached through the same wrapper depth from the
    /// same method and caller. Otherwise the tag is missing and the call is ignored. It adds wall
    /// time since the last Begin, counts the call and, when a sample exists for the current UTC
    /// second, blends its FPS and rewrites its totalMs.
    /// </summary>
    public static void EndInjected(string methodName,string className)
    {
        var tag = string.Format("{0}.{1}",className.Replace(" (",">>>").Replace(")",""),methodName) ;
        string[] split = className.Split(' ');
        try{
             tag = string.Format("{0}.{1}",split[split.Length-1].Replace("(","").Replace(")",""),methodName) ;
        }catch{}

        var callingMethod   = new StackFrame(skipFrames: 3).GetMethod();

        if(callingMethod != null)
        {
            tag     += " ( Child of: "+ callingMethod.DeclaringType.Name +"."+ callingMethod.Name +" )";
        }

        //filter on ones we're recording
        if (!profiles.ContainsKey(tag))
        {
			return;
        }
        
        ProfilePoint currentProfile         = profiles[tag];
        // Measured from lastRecordedDT, so overlapping or recursive spans on one tag count only
        // from the latest Begin.
        currentProfile.totalTime_           += (DateTime.UtcNow - currentProfile.lastRecordedDT);
        currentProfile.totalMilliseconds    = currentProfile.totalTime_.TotalMilliseconds;
        
        if (RunFPSTests)
        {
           
            TrackFPS(Benchy.GetCurrentFPS,false);
    
        }

        var complexEntries                  = currentProfile.complexType ;
        // Only matches a sample created in this same UTC second; spans that cross a second
        // boundary leave their samples untouched.
        var entry =
            complexEntries.Where(x=>x.UTCKey == string.Format("{0}{1}{2}", 
            DateTime.UtcNow.Hour.ToString(),
            DateTime.UtcNow.Minute.ToString("00"),
            DateTime.UtcNow.Second.ToString("00"))).FirstOrDefault() ; 
        
        if(entry !=null){
            // Averages with the stored value: 60 at Begin and 50 now gives 55.
            entry.currentFPS= (Benchy.GetCurrentFPS + entry.currentFPS)/2;
        }
        currentProfile.totalCalls++;
        currentProfile.currentFPSAtTimeOfEvent       =Benchy.GetCurrentFPS;
        
        
        // The entry is a class instance inside the list, so changing it after this store still
        // reaches the saved profile.
        profiles[tag] = currentProfile;
        if(entry!=null)
        {
            TimeSpan totalMs = DateTime.UtcNow - currentProfile.lastRecordedDT;
            if(cycleHertz == 0 ){cycleHertz = 1;}
            // At cycleHertz 1 a 50 ms span gives 50 - 19800, clamped to 0. At 100, the factor
            // 100/cycleHertz is 1 and the offset 20000/100-200 is 0, so it stays 50.
            entry.totalMs = ((totalMs).TotalMilliseconds  * (100/cycleHertz)) / (100/cycleHertz)- (20000/cycleHertz-200) ;
            if(entry.totalMs<0){entry.totalMs=0;}
        }
    }

    /// <summary>
    /// Clears the profiling collections and stops and zeroes the stopwatch without restarting it;
    /// the next BeginInjected starts it again. Unity also calls a method with this name when the
    /// component is reset in the editor. classEntries, Cumulative and the FPS and memory figures
    /// are kept.
    /// </summary>
    public void Reset()
    { 
        profiles.Clear();
        profilesFPS.Clear();
        profilesFPSTimeLine.Clear();
        profileInstances.Clear();
        if(callStackInformation!=null)
        {
            callStackInformation.Clear();
        }
        else
        {
            callStackInformation = new List<CallStackInfo>();
        }
        if(sw==null)
        {
            sw = new Stopwatch();
        }
        sw.Reset();
        IdFPSTimeLine = 0;
    }
  
    /// <summary>
    /// Marks profiling as stopped and stamps LastRun with local time. Resources.UnloadUnusedAssets
    /// is started before the scene objects are counted.
    /// </summary>
    public void OnApplicationQuit()
    {
        _IsRunning = false ;
        LastRun = System.DateTime.Now;
        Resources.UnloadUnusedAssets();
        if(RunUnityScriptAndObjectAnalyzer)
        {
             FindLeaks();
        }
    }

    /// <summary>
    /// Does nothing unless isPaused is true. When called from Update, it refreshes the three FPS
    /// summary entries and the extremes: averageFPS takes the latest value, while lowestFPS and
    /// highestFPS only move outward. On any call with Tracing on, it stores a timeline snapshot
    /// once the shared stopwatch passes 20000/cycleHertz ms and then restarts it, which also
    /// changes the elapsed time BeginInjected reads.
    /// </summary>
    private static void TrackFPS(double fps,bool calledFromUpdate)
    {
         
        if (!isPaused)
        {
            return;    
        }   
        
        if (calledFromUpdate)
        {

            ProfilePoint currentProfile;  
            // TryGetValue followed by a store creates each summary key on first use, so the
            // ContainsKey checks below find it.
            profilesFPS.TryGetValue("Burst FPS", out currentProfile);
            currentProfile.lastRecordedDT                = DateTime.UtcNow;
            profilesFPS["Burst FPS"] = currentProfile;
            
            profilesFPS.TryGetValue("Average FPS", out currentProfile);
            currentProfile.lastRecordedDT                = DateTime.UtcNow;
            profilesFPS["Average FPS"] = currentProfile;
            
            profilesFPS.TryGetValue("Lowest FPS", out currentProfile);
            currentProfile.lastRecordedDT                = DateTime.UtcNow;
            profilesFPS["Lowest FPS"] = currentProfile;
 

            // Holds only the latest FPS passed in, not a mean over time.
            averageFPS = fps;
 
            if (fps <= lowestFPS)
            {
                lowestFPS = fps;
            }
            if (fps >= highestFPS)
            {
                highestFPS = fps;
            }

            string tag = "Average FPS";
            
            if (!profilesFPS.ContainsKey(tag))
            {
                 Debug.LogError("Unmatched Tag. Use Benchy.Begin() to start a profiling section and Benchy.End() to end one");
                return;
            }
            currentProfile = profilesFPS[tag];
            
            // The added span runs from the lastRecordedDT set a few lines above up to now.
            currentProfile.totalTime_           += (DateTime.UtcNow - currentProfile.lastRecordedDT);
            currentProfile.totalMilliseconds    = currentProfile.totalTime_.TotalMilliseconds;
            currentProfile.totalCalls++;
 
            profilesFPS[tag] = currentProfile;

            tag = "Burst FPS";
            
            if (!profilesFPS.ContainsKey(tag))
            {
                 Debug.LogError("Unmatched Tag. Use Benchy.Begin() to start a profiling section and Benchy.End() to end one");
                return;
            }
            currentProfile = profilesFPS[tag];
            
            currentProfile.totalTime_           += (DateTime.UtcNow - currentProfile.lastRecordedDT);
            currentProfile.totalMilliseconds    = currentProfile.totalTime_.TotalMilliseconds;
            currentProfile.totalCalls++;
 
            profilesFPS[tag] = currentProfile;

            tag = "Lowest FPS";
            
            if (!profilesFPS.ContainsKey(tag))
            {
                 Debug.LogError("Unmatched Tag. Use Benchy.Begin() to start a profiling section and Benchy.End() to end one");
                return;
            }
            currentProfile = profilesFPS[tag];
            
            currentProfile.totalTime_           += (DateTime.UtcNow - currentProfile.lastRecordedDT);
            currentProfile.totalMilliseconds    = currentProfile.totalTime_.TotalMilliseconds;
            currentProfile.totalCalls++;
 
            profilesFPS[tag] = currentProfile;

        } 
        if(Tracing)
        {
            // 20000/1 is 20000 ms at the default. This is integer division, so a cycleHertz of 3
            // gives 6666.
            if (sw.Elapsed.TotalMilliseconds >= 20000/(cycleHertz))
            {  
                ProfileFPSTimeLine currentProfile = new ProfileFPSTimeLine();
                currentProfile.currentFPS = GetCurrentFPS;
                currentProfile.UTCKey                              = string.Format(
                                                             "{0}{1}{2}" , 
                                                            DateTime.UtcNow.Hour.ToString(),
                                                            DateTime.UtcNow.Minute.ToString("00"),
                                                            DateTime.UtcNow.Second.ToString("00")
                                                           );
                // Keyed by UTC second, so another snapshot in the same second replaces this one.
                profilesFPSTimeLine[currentProfile.UTCKey] = currentProfile;
                 
                sw.Reset();
                sw.Start();
                 
            }
        }
    }
    /// <summary>
    /// Counts each object that FindObjectsOfType returns, by full type name, into profileInstances.
    /// It adds to counts already there, so quitting after a load sums the new counts with the
    /// loaded ones.
    /// </summary>
    private void FindLeaks()
    {
        //collect all objects in the scene
        UnityEngine.Object[] allObjectsInScene = FindObjectsOfType(typeof(UnityEngine.Object));

        //sorting objs in that scene by counting the types
        foreach (UnityEngine.Object obj in allObjectsInScene)
        {
            string key = obj.GetType().ToString();
            if (profileInstances.ContainsKey(key))
            {
                profileInstances[key]++;
            }
            else
            {
                profileInstances[key] = 1;
            }
        }
    }
}
