using OblaNia.BlindDrive;
using System.Linq;

// The level story, played by the StoryManager beside it in scene 'game'.
// Names the scene must provide:
//   zone objects under 'zones': dirt (DirtZone), mixer (GenericMixerZone), music (MusicZone), rain (RainZone),
//     sea (SeaZone), town (TownZone), tunnel (TunnelZone), window (WindowZone)
//   Player sound sets: default, idle
//   dialog clips (Resources): sounds/dialog/welcome, sounds/dialog/town, sounds/dialog/rain, sounds/dialog/ending
// Passages: start (tutorial, checkpoint) -> dirt road -> town (checkpoint) -> coast (savepoint) -> tunnel (checkpoint)
//   -> ending (no link: the run ends). A run can start at start, town, coast or tunnel (chapters for ChapterLink).

/// <summary>
/// A Cradle story instance.
/// </summary>
public class LevelStory : Cradle.StoryFormats.Harlowe.HarloweStory
{
    
    //Cradle library macros
    public readonly Cradle.StoryFormats.Harlowe.HarloweRuntimeMacros macros1;
    
    // custom macros
    public readonly OblaNia.BlindDrive.StoryMacros macros2;
    
    // constructor
    private LevelStory()
    {
        // initialize stuff
        StartPassage = "start";
        base.Vars = new VarDefs { Story = this, StrictMode = true };
        
        // initialize macro libraries
        macros1 = new Cradle.StoryFormats.Harlowe.HarloweRuntimeMacros
        {
            Story = this
        };
        macros2 = new OblaNia.BlindDrive.StoryMacros
        {
            Story = this
        };
    }
    
    /// <summary>
    /// New variables instance
    /// </summary>
    public new VarDefs Vars { get => (VarDefs)base.Vars; }
    
    /// <summary>
    /// A class that defines the story's variables.
    /// </summary>
    public class VarDefs : Cradle.RuntimeVars
    {
        // constructor
        public VarDefs()
        {
            // declare variables and defaults
        }
    }
    
    // called on startup
    private void Awake()
    {
        
        // initialize story
        Init();
        
        // add special story passages
        passage1_Init();
        passage2_Init();
        passage3_Init();
        passage4_Init();
        passage5_Init();
        passage6_Init();
    }
    
    // initialize and add passage 'start'
    private void passage1_Init()
    {
        Passages["start"] = new Cradle.StoryPassage("start", new string[] {
                "tutorial",
                "checkpoint"}, passage1_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage1_Main()
    {
        // (SoundSet: "default")
        macros2.SoundSet("default");
        
        // (Dialog: "welcome")
        macros2.Dialog("welcome");
        
        // (Wait: 10)
        macros2.Wait(10);
        
        // (ZoneEnter: "dirt")
        macros2.ZoneEnter("dirt");
        
        // story: `[[dirt road]]`
        yield return link("dirt road", "dirt road");
    }
    
    // initialize and add passage 'dirt road'
    private void passage2_Init()
    {
        Passages["dirt road"] = new Cradle.StoryPassage("dirt road", new string[] {
            }, passage2_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage2_Main()
    {
        // (ZoneContinue: "dirt")
        macros2.ZoneContinue("dirt");
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // (ZoneEnter: "mixer", 1)
        macros2.ZoneEnter("mixer", 1);
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // story: `[[town]]`
        yield return link("town", "town");
    }
    
    // initialize and add passage 'town'
    private void passage3_Init()
    {
        Passages["town"] = new Cradle.StoryPassage("town", new string[] {
                "checkpoint"}, passage3_Main);
    }
    
    /// <summary>
    /// A run can start here (retry, resume, chapter select), so the passage switches the sound set
    /// before it enters its own zone.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage3_Main()
    {
        // (SoundSet: "default")
        macros2.SoundSet("default");
        
        // (ZoneEnter: "town")
        macros2.ZoneEnter("town");
        
        // (Dialog: "town", 2)
        macros2.Dialog("town", 2);
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // (ZoneEnter: "music")
        macros2.ZoneEnter("music");
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // story: `[[coast]]`
        yield return link("coast", "coast");
    }
    
    // initialize and add passage 'coast'
    private void passage4_Init()
    {
        Passages["coast"] = new Cradle.StoryPassage("coast", new string[] {
                "savepoint"}, passage4_Main);
    }
    
    /// <summary>
    /// A run can start here (retry, resume, chapter select), so the passage switches the sound set
    /// before it enters its own zone.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage4_Main()
    {
        // (SoundSet: "default")
        macros2.SoundSet("default");
        
        // (ZoneEnter: "sea")
        macros2.ZoneEnter("sea");
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // (ZoneEnter: "rain")
        macros2.ZoneEnter("rain");
        
        // (Dialog: "rain", 0, false)
        macros2.Dialog("rain", 0, false);
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // story: `[[tunnel]]`
        yield return link("tunnel", "tunnel");
    }
    
    // initialize and add passage 'tunnel'
    private void passage5_Init()
    {
        Passages["tunnel"] = new Cradle.StoryPassage("tunnel", new string[] {
                "checkpoint"}, passage5_Main);
    }
    
    /// <summary>
    /// A run can start here too.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage5_Main()
    {
        // (SoundSet: "default")
        macros2.SoundSet("default");
        
        // (ZoneEnter: "tunnel")
        macros2.ZoneEnter("tunnel");
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // (ZoneEnter: "window")
        macros2.ZoneEnter("window");
        
        // (Wait: 5)
        macros2.Wait(5);
        
        // (ZoneExit:)
        macros2.ZoneExit();
        
        // story: `[[ending]]`
        yield return link("ending", "ending");
    }
    
    // initialize and add passage 'ending'
    private void passage6_Init()
    {
        Passages["ending"] = new Cradle.StoryPassage("ending", new string[] {
            }, passage6_Main);
    }
    
    /// <summary>
    /// No link: once its events are done the StoryManager ends the run.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage6_Main()
    {
        // (SoundSet: "idle", 1)
        macros2.SoundSet("idle", 1);
        
        // (Dialog: "ending")
        macros2.Dialog("ending");
        yield break;
    }
}
