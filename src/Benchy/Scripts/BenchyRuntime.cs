/*
 * Draws Benchy profiling results as Unity IMGUI overlays in a screen corner: frame-rate and memory
 * figures from Benchy's getters, and per-method timing and call counts from Benchy.GetProfile.
 * Every public renderer first calls StartRuntimeCapture, which builds the shared static GUIStyles
 * and the translucent panel texture once, and sets Benchy's _IsRunning, isPaused and Tracing
 * flags. The corner renderers draw a 300 by 310 pixel panel at the chosen Location, read the
 * profile through a name-sorted LINQ query, and pick the entry with the highest average
 * milliseconds per call or the most calls. The scrolling list widgets all share one static scroll
 * offset. The small Display helpers draw a single label in a rectangle the caller gives. All
 * drawing goes through GUI and GUILayout, so these methods are meant to be called from an OnGUI
 * callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ProfilePoint = Benchy.ProfilePoint;

/// <summary>
/// Although it derives from MonoBehaviour, every member is static, so callers use the class
/// directly and need no instance in the scene. Each call draws one frame of GUI, so a widget stays
/// visible only while something calls it on every OnGUI pass.
/// </summary>
public class BenchyRuntime : MonoBehaviour {    
	static private Texture2D backgroundTexture;
	
	/// <summary>
	/// Holds the skin that was active on the first capture call. The box-based styles below are
	/// copied from it, so they inherit its box padding, border and font.
	/// </summary>
	static private GUISkin PlayGUISkin;
    /// <summary>
    /// Style for the translucent panel that sits behind every corner widget. It is a copy of the
    /// skin's box style with its normal background replaced by the generated tint texture.
    /// </summary>
    static private GUIStyle background;
	/// <summary>
	/// Style for the bold, centred section headers such as "FPS Output" and "Method Profiling". It
	/// keeps the box look from the skin and uses white text.
	/// </summary>
	static private GUIStyle topicName;

	/// <summary>
	/// Left-aligned, non-wrapping dark grey style used for list names and for every summary line.
	/// Because it does not wrap, long method names run past the row width instead of growing the
	/// row.
	/// </summary>
	static private GUIStyle textStyle;
	/// <summary>
	/// Right-aligned companion to textStyle. It is used for the value column so that numbers line
	/// up against the right edge of each scroll row.
	/// </summary>
	static private GUIStyle textStyleRight;
	static private GUIStyle textStyleCenter;
	
	/// <summary>
	/// One scroll offset shared by every scrolling widget and every corner. Scrolling one list
	/// moves any other list drawn in the same frame. The offset also carries over when the caller
	/// switches between widget types.
	/// </summary>
	static private Vector2 scrollArea;
	
	/// <summary>
	/// Selects what RenderWidget draws. Only these two kinds go through RenderWidget; the calls and
	/// percentage widgets are reached by calling their methods directly.
	/// </summary>
	public enum WidgetType { Overview, ExpensiveMethodsMS };
	/// <summary>
	/// Picks the corner where a widget is drawn. Right corners start at Screen.width - 310 and
	/// lower corners at Screen.height - 320, which leaves a 10 pixel margin around the 300 by 310
	/// panel. A value outside these four members matches no branch, so nothing is drawn.
	/// </summary>
	public enum Location { UpperLeft, UpperRight, LowerLeft, LowerRight };

    /// <summary>
    /// Set to false only at the very end of StartRuntimeCapture. If a step inside that block
    /// throws, the next call repeats the whole setup. Once it is false, the styles are never
    /// rebuilt, even if GUI.skin changes later.
    /// </summary>
    static bool firstTimeRun = true;
	/// <summary>
	/// One-time lazy setup run at the start of every public drawing method, so whichever widget is
	/// drawn first does the work. It reads and changes GUI.skin, which Unity only allows during
	/// OnGUI, so the first call must come from there.
	/// </summary>
	static void StartRuntimeCapture() {
		if(firstTimeRun) {
            // Captures whatever skin is active at the first call. The edits below change the style
            // objects of this shared skin in place, so any other OnGUI code using the same skin
            // also gets the new font sizes and label colour.
            PlayGUISkin = GUI.skin;
			
			GUI.skin = PlayGUISkin;
			
			int fontSize = 12;
			// The box font is scaled by 1.25 and truncated by the int cast: 12 * 1.25 = 15.0,
			// which becomes 15. Label and button text stay at 12.
			GUI.skin.box.fontSize = (int)(fontSize * 1.25);
			GUI.skin.button.fontSize = fontSize;
			GUI.skin.label.fontSize = fontSize;
			
			// Each channel is 60/255, about 0.235, giving an opaque dark grey. The same colour is
			// given to the three text styles below. Default GUI.Label calls, such as the ones in
			// the Display helpers, pick up this colour through the skin's label style.
			GUI.skin.label.normal.textColor = new Color(60f / 255f, 60f / 255f, 60f / 255f, 255f / 255f);
			
			// Built from a fresh GUIStyle rather than a copy of the skin. It therefore does not
			// carry the skin's label padding or the font size set just above, only the alignment,
			// wrapping and colour set here.
			textStyle = new GUIStyle();
			textStyle.wordWrap = false;
			textStyle.alignment = TextAnchor.MiddleLeft;
			textStyle.normal.textColor = new Color(60f / 255f, 60f / 255f, 60f / 255f, 255f / 255f);
	
			// Identical to textStyle except for MiddleRight alignment. The list rows pair the two
			// so the name hugs the left and the value hugs the right of each horizontal row.
			textStyleRight = new GUIStyle();
			textStyleRight.wordWrap = false;
			textStyleRight.alignment = TextAnchor.MiddleRight;
			textStyleRight.normal.textColor = new Color(60f / 255f, 60f / 255f, 60f / 255f, 255f / 255f);

			textStyleCenter = new GUIStyle();
			textStyleCenter.wordWrap = false;
			textStyleCenter.alignment = TextAnchor.MiddleCenter;
			textStyleCenter.normal.textColor = new Color(60f / 255f, 60f / 255f, 60f / 255f, 255f / 255f);
			

            //Generate texture that isn't affected by importing settings.
            Texture2D tempTexture = new Texture2D(16, 16, TextureFormat.ARGB32, false);

            // Fills all 16 x 16 = 256 pixels with the same colour. Because the texture has no mip
            // maps, the panel stretches this single tint over its whole rectangle.
            for (int y = 0; y < tempTexture.height; y++)
            {
                for (int x = 0; x < tempTexture.width; x++)
                {
                    // Black with alpha 50/255, about 0.196, so the panel darkens the scene behind
                    // it by roughly a fifth rather than hiding it.
                    Color color = new Color(0, 0, 0, 50f / 255f);
                    tempTexture.SetPixel(x, y, color);
                }
            }
            // SetPixel only changes the CPU-side copy of the texture. Apply uploads the pixels so
            // the GUI actually draws the tint; without this call the panel would not show the new
            // colour.
            tempTexture.Apply();
            // HideAndDontSave keeps the texture out of the hierarchy and out of saved scenes. It
            // also stops Resources.UnloadUnusedAssets from freeing it while the static style still
            // points at it.
            tempTexture.hideFlags = HideFlags.HideAndDontSave;			
			
			
			// Copied from the captured skin's box so the panel keeps the box border and padding.
			// Only the text settings and the background image differ from the original.
			background = new GUIStyle(PlayGUISkin.box);
			background.wordWrap = false;
			background.alignment = TextAnchor.UpperLeft;
			
			Color normalColor = Color.white;
			normalColor.a = 255f / 255f;
			background.normal.textColor = normalColor;
			
            // Replacing the normal-state background swaps the skin's box image for the flat
            // translucent tint. Other states such as hover keep the images copied from the skin's
            // box.
            background.normal.background = tempTexture;
			
			// A second box copy for headers. Each header is drawn as a 25 pixel strip over the top
			// of its panel, or over a section inside the overview panel.
			topicName = new GUIStyle(PlayGUISkin.box);
			topicName.wordWrap = false;
			topicName.fontStyle = FontStyle.Bold;
			topicName.alignment = TextAnchor.MiddleCenter;
			
			normalColor = Color.white;
			normalColor.a = 255f / 255f;
			topicName.normal.textColor = normalColor;
			
			// Sets Benchy's run flags at the same point as the style setup, so they are set only
			// once per run, at the first drawing call. Later calls never set them again, even if
			// other code changes them.
			Benchy._IsRunning = true;
			Benchy.isPaused = true;
			Benchy.Tracing = true;
			
            firstTimeRun = false;
		}
	}

	/// <summary>
	/// Entry point taking a widget kind. Both branches are plain if tests rather than else-if, but
	/// the enum holds only two values, so one widget at most is drawn per call. Each branch calls
	/// StartRuntimeCapture again, which returns at once after the first run.
	/// </summary>
	public static void RenderWidget(Location location, WidgetType type) {
        StartRuntimeCapture();
		if(type == WidgetType.Overview) {
			RenderOverviewWidget(location);
		}
		if(type == WidgetType.ExpensiveMethodsMS) {
			RenderExpensiveMethodsMSWidget(location);
		}
	}
	
	/// <summary>
	/// Lists every profiled entry with its raw call count in a scrolling panel, followed by a
	/// summary naming the entry with the most calls. The four corner branches share the same layout
	/// and differ only in their base coordinates.
	/// </summary>
	public static void RenderExecutedMethodsCallsWidget(Location location)
	{
        StartRuntimeCapture();
		// TOP RIGHT
		if(location == Location.UpperRight) {
			// The panel is drawn as a label whose text is a single space, so only the tint
			// background shows. For example, with Screen.width = 1920 the panel spans x 1610 to
			// 1910, leaving 10 pixels to the right edge.
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 310), " ", background); 		
			// The header overlaps the top 25 pixels of the panel. This is why the list area below
			// starts 35 pixels down: 25 for the header and 10 of spacing.
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 25), "Executed Methods", topicName); 		
			
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";

			// The list region is inset 5 pixels from the panel's left edge and runs from y 35 to y
			// 210, which is 175 pixels high. Rows beyond that height are reached by scrolling.
			GUILayout.BeginArea(new Rect (Screen.width - 305, 35, 295, 175));			
            // The returned offset is stored back into the shared static field. Without this
            // assignment the scroll position would reset on every frame and the list could not be
            // scrolled.
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// This query runs lazily. Each foreach over profiledMethods enumerates
			// Benchy.GetProfile again and sorts the entries by key in ordinal-insensitive default
			// string order, so both passes below see the entries in name order.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			// The first pass only finds the entry with the highest totalCalls. The list itself is
			// drawn in the second pass, once that maximum is known.
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// The test is strictly greater, so a tie keeps the entry that sorts first by name.
				// For example, "Alpha" with 5 calls and "Beta" with 5 calls report "Alpha". If no
				// entry has more than 0 calls, the name stays empty and the count stays 0.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						// Keys of micro-profiling sections can span several lines. Replacing each
						// newline with a space keeps the single-line summary label from breaking
						// into rows.
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			// The second enumeration of the lazy query draws one row per entry, in the same name
			// order as the first pass.
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (double)item.Value.totalCalls / maxMethodCalls;

				// The value column shows the raw call count, converted with the current culture's
				// default integer formatting.
				string lblAverageValue = item.Value.totalCalls.ToString();
				
				string lblFunctionName = item.Key;
				
				// Micro-profiling rows show their description instead of the key, prefixed with a
				// tab and "+" so they stand out as sub-entries in the list.
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				
				// Each entry is one horizontal group. The name and the count share the row width,
				// so the right-aligned style pushes the count to the far edge.
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label(lblAverageValue , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			// The scroll view and the area must close in the reverse order they were opened.
			// Unbalanced Begin and End calls make GUILayout report errors and break the layout for
			// the rest of the frame.
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();
	
			// The summary sits directly under the list area, at y 210 and y 235, inside the 310
			// pixel panel. The label uses the newline-free name chosen in the first pass.
			GUI.Label(new Rect(Screen.width - 305, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			// The "0" format prints the count with no decimals. The leading run of tabs indents
			// this line so its text falls under the name on the line above.
			GUI.Label(new Rect(Screen.width - 305, 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
		// TOP LEFT
		if(location == Location.UpperLeft) {
			// The upper-left variant uses a fixed x of 10 for the panel and 15 for its contents.
			// It does not depend on the screen size.
			GUI.Label(new Rect(10, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, 10, 300, 25), "Expensive Methods", topicName); 		
			
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";
			
			// The area's x of 15 is the panel x of 10 plus the same 5 pixel inset used in the
			// right-hand corners.
			GUILayout.BeginArea(new Rect (15, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// This is the same sorted, lazy query as in the upper-right branch. It is enumerated
			// twice here, once for the maximum and once for the rows.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// Strictly greater again, so on a tie the alphabetically first entry stays as the
				// reported maximum.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			// Draws the rows with the same name and count layout as the other corners of this
			// widget.
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (double)item.Value.totalCalls / maxMethodCalls;

				string lblAverageValue = item.Value.totalCalls.ToString();
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label(lblAverageValue , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();

			// The summary lines use x 15, matching the list area above them.
			GUI.Label(new Rect(15, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(15, 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
        // BOTTOM LEFT
		if(location == Location.LowerLeft) {
			// Lower panels start at Screen.height - 320. For example, with a 1080 pixel screen the
			// panel spans y 760 to 1070, ending 10 pixels above the bottom edge.
			GUI.Label(new Rect(10, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";

			// The area top is the panel top plus 35. On a 1080 pixel screen that is 760 + 35 =
			// 795, and the area ends at 970.
			GUILayout.BeginArea(new Rect (15, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// The maximum rule is the same as in the upper corners: strictly greater, starting
				// from 0.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			// Row drawing is identical to the upper corners; only the enclosing area's position
			// differs.
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (double)item.Value.totalCalls / maxMethodCalls;

				string lblAverageValue = item.Value.totalCalls.ToString();
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label(lblAverageValue , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();

			// The summary lines are offset 210 and 235 from the panel top. On a 1080 pixel screen
			// they land at y 970 and y 995.
			GUI.Label(new Rect(15, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
		// BOttOM RIGHT
		if(location == Location.LowerRight) {
			// The lower-right corner combines both offsets. On a 1920 by 1080 screen the panel's
			// top-left corner is at (1610, 760).
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";

			// The area is inset 5 pixels on both axes from the panel's top-left corner, plus the
			// 35 pixels taken by the header and spacing.
			GUILayout.BeginArea(new Rect (Screen.width - 305, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// The most-called search is the same here and picks the first name in sorted order
				// on ties.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			// Draws the scrollable rows of names and call counts for the lower-right corner.
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (double)item.Value.totalCalls / maxMethodCalls;

				string lblAverageValue = item.Value.totalCalls.ToString();
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label(lblAverageValue , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();
			
			// Summary lines under the lower-right list, placed with the same 210 and 235 offsets
			// from the panel top.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}		
	}
	
	/// <summary>
	/// Same layout as the calls widget, but each row shows its call count as a percentage of the
	/// most-called entry. The top entry therefore always reads 100.0%.
	/// </summary>
	public static void RenderExecutedMethodsPercWidget(Location location)
	{
        StartRuntimeCapture();
		// TOP RIGHT
		if(location == Location.UpperRight) {
			// The panel and header geometry match the calls widget: 300 by 310 at 10 pixels from
			// the right and top edges.
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 25), "Executed Methods", topicName); 		
			
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";

			GUILayout.BeginArea(new Rect (Screen.width - 305, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// The sorted query is enumerated twice. The maximum call count from the first pass
			// becomes the denominator for every row in the second pass.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// Finds the highest call count with a strict comparison, so a later entry with an
				// equal count does not replace the earlier one.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				// Relative to the maximum, not to the total. For example, with a maximum of 200
				// calls, an entry with 50 calls gives 50 / 200 = 0.25, shown as 25.0%.
				double percCall = (double)item.Value.totalCalls / maxMethodCalls;
				double perc = percCall  * 100; 

				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
								
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// "F1" gives one decimal place. For example, 33.333 shows as 33.3%; very small
				// shares may round to 0.0%.
				GUILayout.Label((perc).ToString("F1") + "%", textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();
			
			// The summary still reports the raw maximum call count, so readers can turn the
			// percentages back into call numbers.
			GUI.Label(new Rect(Screen.width - 305, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
		// TOP LEFT
		if(location == Location.UpperLeft) {
			// Upper-left panel for the percentage widget, placed at the same fixed 10 by 10 offset
			// as the other upper-left widgets.
			GUI.Label(new Rect(10, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, 10, 300, 25), "Expensive Methods", topicName); 		
			
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";
			
			GUILayout.BeginArea(new Rect (15, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// The sorted query is re-run on each foreach, so the rows are drawn in key order.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// The maximum search sets the denominator used by every row below.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				// Each row's share is its calls divided by the largest count. For example, 120
				// calls against a maximum of 480 gives 0.25, which becomes 25.0%.
				double percCall = (double)item.Value.totalCalls / maxMethodCalls;
				double perc = percCall  * 100; 

				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
								
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label((perc).ToString("F1") + "%", textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();

			// Summary for the upper-left percentage panel, drawn beneath the 175 pixel list area.
			GUI.Label(new Rect(15, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(15, 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
        // BOTTOM LEFT
		if(location == Location.LowerLeft) {
			// The lower-left percentage panel uses the screen-height offset of 320 for its top
			// edge.
			GUI.Label(new Rect(10, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";

			GUILayout.BeginArea(new Rect (15, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// Same lazy sorted query, enumerated once for the maximum and once for the rows.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// Tracks the most-called entry; ties go to the entry that sorts earlier.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				// Percentage of the maximum call count, scaled by 100 on the next line before it
				// is formatted.
				double percCall = (double)item.Value.totalCalls / maxMethodCalls;
				double perc = percCall  * 100; 

				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}

				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label((perc).ToString("F1") + "%", textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();

			// Summary positions come from the panel top plus fixed offsets, so they move with the
			// screen height.
			GUI.Label(new Rect(15, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
		// BOttOM RIGHT
		if(location == Location.LowerRight) {
			// The lower-right percentage panel combines the width and height offsets.
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
            string maxMethodsCallsName = "";

			GUILayout.BeginArea(new Rect (Screen.width - 305, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// Sorted query for the lower-right branch; both passes see the same name order.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// Keeps the highest call count seen so far, with a strict greater-than test.
				if(item.Value.totalCalls > maxMethodCalls) {
					maxMethodsCallsName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxMethodsCallsName = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				// The row value is calls divided by the maximum; the entry with the maximum always
				// yields exactly 1.0, shown as 100.0%.
				double percCall = (double)item.Value.totalCalls / maxMethodCalls;
				double perc = percCall  * 100; 

				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}

				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label((perc).ToString("F1") + "%", textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();
			
			// Summary lines for the lower-right corner, at 210 and 235 below the panel top.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxMethodsCallsName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 235, 295, 25), string.Format("{0} with {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}		
	}
	
	/// <summary>
	/// Lists each entry's average milliseconds per call in a scrolling panel, then names the entry
	/// with the highest average. The average is totalTime_ in milliseconds divided by totalCalls,
	/// so a rarely called but slow method can outrank a frequent one.
	/// </summary>
	public static void RenderExpensiveMethodsMSWidget(Location location)
	{
        StartRuntimeCapture();
		// TOP RIGHT
		if(location == Location.UpperRight) {
			// Uses the same panel and header geometry as the other list widgets for the
			// upper-right corner.
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 25), "Expensive Methods", topicName); 		
			
			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";

			GUILayout.BeginArea(new Rect (Screen.width - 305, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// The sorted query is enumerated twice: the first pass finds the highest average, and
			// the second draws the rows in name order.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Compares average time per call rather than total time. For example, 12 ms over 4
				// calls averages 3 ms, and it outranks 20 ms over 10 calls, which averages 2 ms.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						// For micro-profiling sections, the newlines in the key become spaces so
						// the name fits the single summary line.
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					// Stores the average of the current leader. Starting from 0, an entry needs a
					// positive average to be chosen at all.
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				// "F3" shows three decimals. For example, 12 ms over 4 calls gives 3.000, and 1 ms
				// over 3 calls gives 0.333.
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				// Sub-section rows show the tab-and-plus prefix with their description, as in the
				// other list widgets.
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// The unit is appended with no space, producing labels such as "3.000ms".
				GUILayout.Label(lblAverageValue + "ms" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();
			
			// The summary uses the newline-free name found in the first pass. It stays empty if no
			// entry had a positive average.
			GUI.Label(new Rect(Screen.width - 305, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			// The "0.000" format gives the same three decimals as the list rows, so the summary
			// value matches its row.
			GUI.Label(new Rect(Screen.width - 305, 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}
		
		// TOP LEFT
		if(location == Location.UpperLeft) {
			// The upper-left panel at the fixed 10 by 10 offset.
			GUI.Label(new Rect(10, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, 10, 300, 25), "Expensive Methods", topicName); 		
			
			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";
			
			GUILayout.BeginArea(new Rect (15, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// Same sorted query; each foreach enumerates Benchy.GetProfile again.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Strictly greater average wins; on a tie the name that sorts first stays.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				// The per-call average is formatted with three decimals for the right-hand column.
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// Millisecond label for each row, right-aligned by textStyleRight.
				GUILayout.Label(lblAverageValue + "ms" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();

			// Summary lines under the upper-left list area.
			GUI.Label(new Rect(15, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(15, 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}
		
        // BOTTOM LEFT
		if(location == Location.LowerLeft) {
			// The lower-left panel, whose top edge is Screen.height - 320.
			GUI.Label(new Rect(10, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";

			GUILayout.BeginArea(new Rect (15, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// Sorted by key, so the list order does not depend on the timings.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Finds the highest average time per call in the lower-left branch.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				// Each row's text is the average milliseconds per call, formatted with three
				// decimals.
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label(lblAverageValue + "ms" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();

			// Summary for the lower-left corner; the y positions are relative to the panel top.
			GUI.Label(new Rect(15, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}
		
		// BOttOM RIGHT
		if(location == Location.LowerRight) {
			// The lower-right panel for the milliseconds widget.
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";

			GUILayout.BeginArea(new Rect (Screen.width - 305, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			// The query is run twice in this branch, once per foreach.
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// The highest average per call becomes the summary entry.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				// The average value shown in this row, formatted "F3".
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				GUILayout.Label(lblAverageValue + "ms" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();
			
			// Summary lines for the lower-right milliseconds panel.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}		
	}
	
	/// <summary>
	/// Lists each entry's share of the sum of all per-call averages, then names the entry with the
	/// highest average. The shares are of summed averages, not of total elapsed time, so a fast
	/// method called often can show a small share.
	/// </summary>
	public static void RenderExpensiveMethodsPercWidget(Location location)
	{
        StartRuntimeCapture();
		// TOP RIGHT
		if(location == Location.UpperRight) {
			// The upper-right panel for the percentage-of-time widget.
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 25), "Expensive Methods", topicName); 		
			
			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";

			GUILayout.BeginArea(new Rect (Screen.width - 305, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                // totalMS builds up the sum of every entry's average milliseconds per call. That
                // sum is the denominator used for each row's share in the second pass.
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
                totalMSCalls += item.Value.totalCalls;

				// Tracks the highest average per call for the summary line, separately from the
				// running sum.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				// The share of the summed averages. For example, with averages of 3 ms and 1 ms,
				// totalMS is 4 ms, and the rows read 75.0% and 25.0%. Because the rows divide by
				// the same sum, the column adds up to about 100%.
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// Multiplies by 100 and formats with one decimal, so a share of 0.3333 shows as
				// 33.3%.
				GUILayout.Label((percTotal * 100).ToString("F1") + "%" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();
			
				// The summary reports the highest average in milliseconds, not as a percentage.
				GUI.Label(new Rect(Screen.width - 305, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
				GUI.Label(new Rect(Screen.width - 305, 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}
		
		// TOP LEFT
		if(location == Location.UpperLeft) {
			// The upper-left panel for the percentage-of-time widget.
			GUI.Label(new Rect(10, 10, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, 10, 300, 25), "Expensive Methods", topicName); 		
			
			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";
			
			GUILayout.BeginArea(new Rect (15, 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                // Sums the per-call averages; the rows below divide by this total.
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Keeps the largest average per call, with ties going to the name that sorts
				// first.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				// The row share is the entry's average divided by the summed averages from the
				// first pass.
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// Shows the share as a percentage with one decimal place.
				GUILayout.Label((percTotal * 100).ToString("F1") + "%" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();
			GUILayout.EndArea ();

			// Summary under the upper-left list area.
			GUI.Label(new Rect(15, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(15, 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}
		
        // BOTTOM LEFT
		if(location == Location.LowerLeft) {
			// The lower-left panel for the percentage-of-time widget.
			GUI.Label(new Rect(10, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(10, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";

			GUILayout.BeginArea(new Rect (15, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                // Accumulates the denominator for the row shares.
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Finds the summary entry by the highest average time per call.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				// Each row's fraction of the summed averages, computed after the first pass is
				// complete.
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// Percentage label, for example 0.125 shows as 12.5%.
				GUILayout.Label((percTotal * 100).ToString("F1") + "%" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();

			// Summary for the lower-left corner, at fixed offsets from the panel top.
			GUI.Label(new Rect(15, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}
		
		// BOttOM RIGHT
		if(location == Location.LowerRight) {
			// The lower-right panel for the percentage-of-time widget.
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 310), " ", background); 		
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 25), "Expensive Methods", topicName); 		

			int longestMethodNameLength = 0;
			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxValue = 0;
            string maxFunctionName = "";

			GUILayout.BeginArea(new Rect (Screen.width - 305, Screen.height - 320 + 35, 295, 175));			
            scrollArea = GUILayout.BeginScrollView (scrollArea);		
			
			var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
                // Sum of averages used as the shared denominator for this branch's rows.
                totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Strict comparison of averages for the most-expensive summary.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
	
				if(longestMethodNameLength < item.Key.Length) {
					longestMethodNameLength = item.Key.Length;
				}
				
				if(item.Value.microProfilingSection) {
					if(longestMethodNameLength < ("\t+" + item.Value.microProfilingSectionDesc).Length) {
						longestMethodNameLength = ("\t+" + item.Value.microProfilingSectionDesc).Length;
					}
				}
			}			

			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				double percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / maxValue;
				string lblAverageValue = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls).ToString("F3");
				
				string lblFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					lblFunctionName = "\t+" + item.Value.microProfilingSectionDesc;
				}
				
				// Share of the summed averages for this row.
				percTotal = (item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls) / totalMS;
				
				GUILayout.BeginHorizontal ();
				GUILayout.Label(lblFunctionName, textStyle);
				// One-decimal percentage label in the right-hand column.
				GUILayout.Label((percTotal * 100).ToString("F1") + "%" , textStyleRight);
				GUILayout.EndHorizontal ();
			}
			
			GUILayout.EndScrollView ();			
			GUILayout.EndArea ();
			
			// Summary lines for the lower-right percentage panel.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
		}		
	}

	/// <summary>
	/// Fills one 300 by 310 panel with three stacked sections: frame-rate figures, memory figures
	/// and a method summary. The method summary names both the entry with the highest average
	/// milliseconds per call and the entry with the most calls. It draws no scrolling list, so it
	/// does not touch the shared scroll offset.
	/// </summary>
	public static void RenderOverviewWidget(Location location)
	{
        StartRuntimeCapture();
		// TOP RIGHT
		if(location == Location.UpperRight) {
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 310), " ", background); 
			// The first header strip. Its figures follow every 25 pixels at y 35, 60 and 85.
			GUI.Label(new Rect(Screen.width - 310, 10, 300, 25), "FPS Output", topicName); 		
			
			// Reads Benchy.GetAverageFPS and formats it with "0", which rounds to a whole number.
			// For example, 59.6 shows as 60.
			GUI.Label(new Rect(Screen.width - 305, 35, 295, 25), string.Format("{0} {1}", "Average:\t", Benchy.GetAverageFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, 60, 295, 25), string.Format("{0} {1}", "Low:\t\t\t", Benchy.GetLowestFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, 85, 295, 25), string.Format("{0} {1}", "High:\t\t\t", Benchy.GetHighestFPS.ToString("0")), textStyle);

			GUI.Label(new Rect(Screen.width - 310, 110, 300, 25), "Memory Usage", topicName); 		
			// Divides by 1,000,000 and labels the result mb, rounded to a whole number. For
			// example, 52,400,000 shows as "52 mb".
			GUI.Label(new Rect(Screen.width - 305, 135, 295, 25), string.Format("{0} {1} mb", "Current:\t\t", (Benchy.GetMemoryAlloc / 1000000.0).ToString("0")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, 160, 295, 25), string.Format("{0} {1} mb", "Peak:\t\t", (Benchy.GetPeakMemoryAlloc / 1000000.0).ToString("0")), textStyle);

			// The third header at y 185. The four summary lines below fill y 210 to 310, ending
			// exactly at the panel's 310 pixel height.
			GUI.Label(new Rect(Screen.width - 310, 185, 300, 25), "Method Profiling", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
			double maxValue = 0;
			string maxFunctionName = "";
			
			// The range variable is called method2 because the local string method is declared
			// later in this branch and holds the most-called name.
			var profiledMethods = from method2 in Benchy.GetProfile orderby method2.Key select method2;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// The first pass picks the highest average milliseconds per call, using a strict
				// comparison that starts from 0.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
			}
			
			// The call-count maximum is reset before the second pass, so the most-executed search
			// starts fresh from 0.
			maxMethodCalls = 0;
			string method = "";
			// The second pass re-runs the sorted query and picks the entry with the most calls.
			// This can be a different entry from the most expensive one found above.
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Strictly greater call count, so ties go to the name that sorts first.
				if(item.Value.totalCalls > maxMethodCalls) {
					method = item.Key;
					
					if(item.Value.microProfilingSection) {
						method = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}
			
			// The first two summary lines report the most expensive entry and its average with
			// three decimals.
			GUI.Label(new Rect(Screen.width - 305, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
			// The last two lines report the most-called entry and its count, formatted without
			// decimals.
			GUI.Label(new Rect(Screen.width - 305, 260, 295, 25), string.Format("{0} {1} ", "Most Executed:\t\t", method), textStyle);
			GUI.Label(new Rect(Screen.width - 305, 285, 295, 25), string.Format("{0} at {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		// TOP LEFT
		if(location == Location.UpperLeft) {
			// The upper-left overview panel. Its section content is inset to x 15 while the
			// headers span the full panel from x 10.
			GUI.Label(new Rect(10, 10, 300, 310), " ", background); 
			GUI.Label(new Rect(10, 10, 300, 25), "FPS Output", topicName); 		
			
			// FPS lines at y 35, 60 and 85, each 25 pixels high.
			GUI.Label(new Rect(15, 35, 295, 25), string.Format("{0} {1}", "Average:\t", Benchy.GetAverageFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(15, 60, 295, 25), string.Format("{0} {1}", "Low:\t\t\t", Benchy.GetLowestFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(15, 85, 295, 25), string.Format("{0} {1}", "High:\t\t\t", Benchy.GetHighestFPS.ToString("0")), textStyle);

			GUI.Label(new Rect(10, 110, 300, 25), "Memory Usage", topicName); 		
			// Current and peak memory values use the same 1,000,000 divisor and whole-number
			// rounding.
			GUI.Label(new Rect(15, 135, 295, 25), string.Format("{0} {1} mb", "Current:\t\t", (Benchy.GetMemoryAlloc / 1000000.0).ToString("0")), textStyle);
			GUI.Label(new Rect(15, 160, 295, 25), string.Format("{0} {1} mb", "Peak:\t\t", (Benchy.GetPeakMemoryAlloc / 1000000.0).ToString("0")), textStyle);

			GUI.Label(new Rect(10, 185, 300, 25), "Method Profiling", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
			double maxValue = 0;
			string maxFunctionName = "";
			
			// The same sorted query is enumerated once for the expensive search and once for the
			// executed search.
			var profiledMethods = from method2 in Benchy.GetProfile orderby method2.Key select method2;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Highest average per call for the upper-left overview.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
			}
			
			maxMethodCalls = 0;
			string method = "";
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Highest call count for the upper-left overview; the count was reset just before
				// this loop.
				if(item.Value.totalCalls > maxMethodCalls) {
					method = item.Key;
					
					if(item.Value.microProfilingSection) {
						method = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}
			
			// The four summary lines for the upper-left overview, ending at y 310.
			GUI.Label(new Rect(15, 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(15, 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
			GUI.Label(new Rect(15, 260, 295, 25), string.Format("{0} {1} ", "Most Executed:\t\t", method), textStyle);
			GUI.Label(new Rect(15, 285, 295, 25), string.Format("{0} at {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
        // BOTTOM LEFT
		if(location == Location.LowerLeft) {
			// The lower-left overview panel; every row adds its offset to Screen.height - 320.
			GUI.Label(new Rect(10, Screen.height - 320, 300, 310), " ", background); 
			GUI.Label(new Rect(10, Screen.height - 320, 300, 25), "FPS Output", topicName); 		
			
			// On a 1080 pixel screen the average-FPS line sits at 760 + 35 = 795.
			GUI.Label(new Rect(15, Screen.height - 320 + 35, 295, 25), string.Format("{0} {1}", "Average:\t", Benchy.GetAverageFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 60, 295, 25), string.Format("{0} {1}", "Low:\t\t\t", Benchy.GetLowestFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 85, 295, 25), string.Format("{0} {1}", "High:\t\t\t", Benchy.GetHighestFPS.ToString("0")), textStyle);

			GUI.Label(new Rect(10, Screen.height - 320 + 110, 300, 25), "Memory Usage", topicName); 		
			// Memory lines at offsets 135 and 160 from the panel top.
			GUI.Label(new Rect(15, Screen.height - 320 + 135, 295, 25), string.Format("{0} {1} mb", "Current:\t\t", (Benchy.GetMemoryAlloc / 1000000.0).ToString("0")), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 160, 295, 25), string.Format("{0} {1} mb", "Peak:\t\t", (Benchy.GetPeakMemoryAlloc / 1000000.0).ToString("0")), textStyle);

			GUI.Label(new Rect(10, Screen.height - 320 + 185, 300, 25), "Method Profiling", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
			double maxValue = 0;
			string maxFunctionName = "";
			
			// Sorted profile query for the lower-left overview.
			var profiledMethods = from method2 in Benchy.GetProfile orderby method2.Key select method2;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Picks the most expensive entry by average time per call.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
			}
			
			maxMethodCalls = 0;
			string method = "";
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// Picks the most executed entry by raw call count.
				if(item.Value.totalCalls > maxMethodCalls) {
					method = item.Key;
					
					if(item.Value.microProfilingSection) {
						method = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}
			
			// The summary lines occupy offsets 210 to 285 from the panel top.
			GUI.Label(new Rect(15, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 260, 295, 25), string.Format("{0} {1} ", "Most Executed:\t\t", method), textStyle);
			GUI.Label(new Rect(15, Screen.height - 320 + 285, 295, 25), string.Format("{0} at {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
		
		// BOTTOM RIGHT
		if(location == Location.LowerRight) {
			// The lower-right overview panel, using both the width and height offsets.
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 310), " ", background); 
			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320, 300, 25), "FPS Output", topicName); 		
			
			// The FPS figures are inset 5 pixels from the panel's left edge at Screen.width - 305.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 35, 295, 25), string.Format("{0} {1}", "Average:\t", Benchy.GetAverageFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 60, 295, 25), string.Format("{0} {1}", "Low:\t\t\t", Benchy.GetLowestFPS.ToString("0")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 85, 295, 25), string.Format("{0} {1}", "High:\t\t\t", Benchy.GetHighestFPS.ToString("0")), textStyle);

			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320 + 110, 300, 25), "Memory Usage", topicName); 		
			// Memory figures for the lower-right overview.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 135, 295, 25), string.Format("{0} {1} mb", "Current:\t\t", (Benchy.GetMemoryAlloc / 1000000.0).ToString("0")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 160, 295, 25), string.Format("{0} {1} mb", "Peak:\t\t", (Benchy.GetPeakMemoryAlloc / 1000000.0).ToString("0")), textStyle);

			GUI.Label(new Rect(Screen.width - 310, Screen.height - 320 + 185, 300, 25), "Method Profiling", topicName); 		

			double totalMS = 0.0;
			double totalMSCalls = 0;
			
			double maxMethodCalls = 0;
			double maxValue = 0;
			string maxFunctionName = "";
			
			// The sorted query is enumerated twice in this branch.
			var profiledMethods = from method2 in Benchy.GetProfile orderby method2.Key select method2;
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// The strict comparison keeps the first entry in name order when averages tie.
				if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
					maxFunctionName = item.Key;
					
					if(item.Value.microProfilingSection) {
						maxFunctionName = item.Key.Replace("\n", " ");
					}
					
					maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				}
			}
			
			maxMethodCalls = 0;
			string method = "";
			foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
			{
				totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
				totalMSCalls += item.Value.totalCalls;

				// The call-count search that feeds the "Most Executed" lines.
				if(item.Value.totalCalls > maxMethodCalls) {
					method = item.Key;
					
					if(item.Value.microProfilingSection) {
						method = item.Key.Replace("\n", " ");
					}
					
					maxMethodCalls = item.Value.totalCalls;
				}
			}
			
			// The four summary lines for the lower-right overview.
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 210, 295, 25), string.Format("{0} {1} ", "Most Expensive:\t", maxFunctionName), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 235, 295, 25), string.Format("{0} at {1} ms", "\t\t\t\t\t\t\t", maxValue.ToString("0.000")), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 260, 295, 25), string.Format("{0} {1} ", "Most Executed:\t\t", method), textStyle);
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 320 + 285, 295, 25), string.Format("{0} at {1} calls", "\t\t\t\t\t\t\t", maxMethodCalls.ToString("0")), textStyle);
		}
	}
	
	/// <summary>
	/// Draws one label at the caller's rectangle with the skin's default label style. That style
	/// uses the 12 point grey text set in StartRuntimeCapture. The value comes from
	/// Benchy.GetAverageFPS, rounded to a whole number; for example, labelText "FPS:" and 59.6 give
	/// "FPS: 60". With the default empty labelText the text starts with a space.
	/// </summary>
	public static void DisplayCurrentFPS(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1}", labelText, Benchy.GetAverageFPS.ToString("0")));
	}

	/// <summary>
	/// Like DisplayCurrentFPS, but shows Benchy.GetLowestFPS rounded to a whole number after the
	/// caller's label text.
	/// </summary>
	public static void DisplayLowestFPS(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1}", labelText, Benchy.GetLowestFPS.ToString("0")));
	}

	/// <summary>
	/// Shows Benchy.GetHighestFPS in the same label format as the other FPS helpers.
	/// </summary>
	public static void DisplayHighesttFPS(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1}", labelText, Benchy.GetHighestFPS.ToString("0")));
	}

	/// <summary>
	/// Shows Benchy.GetMemoryAlloc divided by 1,000,000 as a whole number followed by "mb". For
	/// example, 3,600,000 shows as "4 mb".
	/// </summary>
	public static void DisplayMemoryUsage(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1} mb", labelText, (Benchy.GetMemoryAlloc / 1000000.0).ToString("0")));
	}

	/// <summary>
	/// The peak counterpart of DisplayMemoryUsage, using Benchy.GetPeakMemoryAlloc with the same
	/// divisor and rounding.
	/// </summary>
	public static void DisplayPeakMemoryUsage(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1} mb", labelText, (Benchy.GetPeakMemoryAlloc / 1000000.0).ToString("0")));
	}

	/// <summary>
	/// Runs the same search as the widgets for the entry with the highest average milliseconds per
	/// call, then draws it as one label. The label has the form labelText, name, "at", the average
	/// with three decimals, and "ms".
	/// </summary>
	public static void DisplayMostExpensiveMethodCall(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        double totalMS = 0.0;
		double totalMSCalls = 0;
		
		double maxValue = 0;
		string maxFunctionName = "";
		
		var profiledMethods = from method in Benchy.GetProfile orderby method.Key select method;
		foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
		{
			totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
			totalMSCalls += item.Value.totalCalls;

			// Strictly greater from a start of 0, so on an empty profile the label shows an empty
			// name and 0.000 ms.
			if(item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls > maxValue) {
				maxFunctionName = item.Key;
				
				if(item.Value.microProfilingSection) {
					maxFunctionName = item.Key.Replace("\n", " ");
				}
				
				maxValue = item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
			}
		}
		
		// Multi-line section keys have already had their newlines replaced, so the whole result
		// fits in the single label.
		GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1} at {2} ms", labelText, maxFunctionName, maxValue.ToString("0.000")));
	}

	/// <summary>
	/// Finds the entry with the most calls and draws it as labelText, name, "with", the count and
	/// "calls". The range variable is method2 because the result string is already called method.
	/// </summary>
	public static void DisplayMostExecutedMethodCall(float left, float top, float width, float height, string labelText = "") {
        StartRuntimeCapture();
        double totalMS = 0.0;
		double totalMSCalls = 0;
		
		double maxMethodCalls = 0;
		string method = "";
		
		var profiledMethods = from method2 in Benchy.GetProfile orderby method2.Key select method2;
		foreach(KeyValuePair<string, ProfilePoint> item in profiledMethods)
		{
			totalMS += item.Value.totalTime_.TotalMilliseconds / item.Value.totalCalls;
			totalMSCalls += item.Value.totalCalls;

			// Strict comparison starting from 0, so on ties the name that sorts first wins.
			if(item.Value.totalCalls > maxMethodCalls) {
				method = item.Key;
				
				if(item.Value.microProfilingSection) {
					method = item.Key.Replace("\n", " ");
				}
				
				maxMethodCalls = item.Value.totalCalls;
			}
		}
		
		// The count is formatted with "0", so it prints as a whole number even though it is held
		// in a double.
		GUI.Label(new Rect(left, top, width, height), string.Format("{0} {1} with {2} calls", labelText, method, maxMethodCalls.ToString("0")));
	}
}
