using OblaNia.BlindDrive;
using System.Linq;

/// <summary>
/// A Cradle story instance.
/// </summary>
public class BlindDriveMenu : Cradle.StoryFormats.Harlowe.HarloweStory
{
    
    //Cradle library macros
    public readonly Cradle.StoryFormats.Harlowe.HarloweRuntimeMacros macros1;
    
    // custom macros
    public readonly OblaNia.BlindDrive.StoryMacros macros2;
    
    // constructor
    private BlindDriveMenu()
    {
        // initialize stuff
        StartPassage = "begin";
        // Strict mode makes reads and writes of undeclared story variables fail instead of
        // silently creating them, so every name used by the passages must be declared in VarDefs.
        base.Vars = new VarDefs { Story = this, StrictMode = true };
        
        // initialize macro libraries
        macros1 = new Cradle.StoryFormats.Harlowe.HarloweRuntimeMacros
        {
            Story = this
        };
        // Custom macros share this story instance so they read and write the same variables as the
        // Harlowe runtime macros.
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
        // variables
        public Cradle.StoryVar soundcheckEntry;
        /// <summary>
        /// Set to false by the 'startup' passage; the sound check passages cast it to bool, so it
        /// must hold a boolean before any of them run.
        /// </summary>
        public Cradle.StoryVar detection;
        /// <summary>
        /// Holds the name of the passage the options screen was entered from, so its back link can
        /// return there; screens tagged options-screen never overwrite it.
        /// </summary>
        public Cradle.StoryVar optionsEntry;
        public Cradle.StoryVar creditsEntry;
        /// <summary>
        /// Never set in this story; while it stays unset or false, 'begin' always sends the player
        /// through the sound check.
        /// </summary>
        public Cradle.StoryVar doneSoundcheck;
        /// <summary>
        /// Never set in this story; while it stays unset or false, 'newgame' always routes to the
        /// controller screen before starting.
        /// </summary>
        public Cradle.StoryVar doneController;
        
        // constructor
        public VarDefs()
        {
            // declare variables and defaults
            VarDef("soundcheckEntry", () => soundcheckEntry, val => { soundcheckEntry = val; });
            // Each VarDef binds a story variable name to its field; the string must match the name
            // used in passages exactly, or strict mode rejects it.
            VarDef("detection", () => detection, val => { detection = val; });
            VarDef("optionsEntry", () => optionsEntry, val => { optionsEntry = val; });
            VarDef("creditsEntry", () => creditsEntry, val => { creditsEntry = val; });
            VarDef("doneSoundcheck", () => doneSoundcheck, val => { doneSoundcheck = val; });
            VarDef("doneController", () => doneController, val => { doneController = val; });
        }
    }
    
    // called on startup
    private void Awake()
    {
        
        // initialize story
        Init();
        
        // add special story passages
        passage1_Init();
        // Every passage must be registered before the story starts, because links and gotos look
        // passages up by name in Passages and an unregistered name cannot be reached.
        passage2_Init();
        passage3_Init();
        passage4_Init();
        passage5_Init();
        passage6_Init();
        passage7_Init();
        passage8_Init();
        passage9_Init();
        passage10_Init();
        passage11_Init();
        passage12_Init();
        passage13_Init();
        passage14_Init();
        passage15_Init();
        passage16_Init();
        passage17_Init();
        passage18_Init();
        passage19_Init();
        passage20_Init();
        passage21_Init();
        passage22_Init();
        passage23_Init();
    }
    
    // initialize and add passage 'soundcheck-intro'
    private void passage1_Init()
    {
        // An empty tag array means this passage carries none of the special tags such as
        // options-screen, startup or nomouse.
        Passages["soundcheck-intro"] = new Cradle.StoryPassage("soundcheck-intro", new string[] {
            }, passage1_Main);
    }
    
    /// <summary>
    /// Remembers where the sound check was entered from, so 'soundcheck-end' can return to options
    /// rather than the title. On the very first passage the history is empty, so the entry is left
    /// unset.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage1_Main()
    {
        // (if:)
        if (macros1.history()[(Cradle.StoryVar)("length")] > 0)
        {
            // (set:)
            Vars.soundcheckEntry = macros1.history()[(Cradle.StoryVar)("last")];
            
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // (if:)
        if ((bool)Vars.detection)
        {
            
            // story: 'Let's do a quick headphones test.'
            yield return text("Let\'s do a quick headphones test.");
        }
        else
        {
            
            // story: 'Please put headphones on to play.'
            yield return text("Please put headphones on to play.");
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue->soundcheck-test]]`
        yield return link("continue", "soundcheck-test");
    }
    
    // initialize and add passage 'title'
    private void passage2_Init()
    {
        Passages["title"] = new Cradle.StoryPassage("title", new string[] {
            }, passage2_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage2_Main()
    {
        // (text-style:)
        using (Group("bold", true))
        {
            
            // story: '**BLIND DRIVE**'
            yield return text("BLIND DRIVE");
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue->main menu]]`
        yield return link("continue", "main menu");
    }
    
    // initialize and add passage 'main menu'
    private void passage3_Init()
    {
        Passages["main menu"] = new Cradle.StoryPassage("main menu", new string[] {
            }, passage3_Main);
    }
    
    /// <summary>
    /// Both resume and new game lead to 'newgame', which decides between the controller screen and
    /// the game itself.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage3_Main()
    {
        // story: `[[resume = continue->newgame]]`
        yield return link("resume = continue", "newgame");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[newgame = start new game->newgame]]`
        yield return link("newgame = start new game", "newgame");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[chapters = choose chapter->choose chapter]]`
        yield return link("chapters = choose chapter", "choose chapter");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[options->options]]`
        yield return link("options", "options");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[quit->quit]]`
        yield return link("quit", "quit");
    }
    
    // initialize and add passage 'choose chapter'
    private void passage4_Init()
    {
        Passages["choose chapter"] = new Cradle.StoryPassage("choose chapter", new string[] {
            }, passage4_Main);
    }
    
    /// <summary>
    /// Every chapter currently loads through 'newgame', so the controller check still applies
    /// before play.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage4_Main()
    {
        // story: `[[load->newgame]]`
        yield return link("load", "newgame");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[back->main menu]]`
        yield return link("back", "main menu");
    }
    
    // initialize and add passage 'options'
    private void passage5_Init()
    {
        Passages["options"] = new Cradle.StoryPassage("options", new string[] {
            }, passage5_Main);
    }
    
    /// <summary>
    /// The entry point is only recorded when coming from a screen without the options-screen tag.
    /// Returning from credits, controller or sound check end therefore keeps the original caller,
    /// and back still leads out of options instead of looping between sub-screens.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage5_Main()
    {
        // (if:)
        if (macros1.passage((string)macros1.history()[(Cradle.StoryVar)("last")])[(Cradle.StoryVar)("tags")].Contains("options-screen") == false)
        {
            
            // (set:)
            Vars.optionsEntry = macros1.history()[(Cradle.StoryVar)("last")];
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[controls|41887f]]`
        yield return link("controls", null, () => enchantHook("41887f", Cradle.StoryFormats.Harlowe.HarloweEnchantCommand.Replace, passage5_Fragment_0));

        // hook: 41887f
        using (Group("hook","41887f"))
        {
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[vibrate|6f95af]]`
        yield return link("vibrate", null, () => enchantHook("6f95af", Cradle.StoryFormats.Harlowe.HarloweEnchantCommand.Replace, passage5_Fragment_1));

        // hook: 6f95af
        using (Group("hook","6f95af"))
        {
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // (if:)
        if (Vars.optionsEntry == (string)("main menu"))
        {
            
            // story: '<BR>'
            yield return lineBreak();
            
            // story: '  '
            yield return text("  ");
            
            // story: `[[controller->controller]]`
            yield return link("controller", "controller");
            
            // story: '<BR>'
            yield return lineBreak();
            
            // story: '  '
            yield return text("  ");
            
            // story: `[[sound check->soundcheck-intro]]`
            yield return link("sound check", "soundcheck-intro");
            
            // story: '<BR>'
            yield return lineBreak();
            
            // story: '  '
            yield return text("  ");
            
            // story: `[[credits->credits]]`
            yield return link("credits", "credits");
            
            // story: '<BR>'
            yield return lineBreak();
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // enchantment (hook: 65cf85)
        using (Group("hook","65cf85"))
        {
            // story: `[[back|65cf85$]]`
            yield return link("back", null, () => enchantHook("65cf85", Cradle.StoryFormats.Harlowe.HarloweEnchantCommand.Replace, passage5_Fragment_2));
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
    }
    
    // fragment '41887f$'
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage5_Fragment_0()
    {
        // The controls hook is replaced with empty content, so clicking it only clears the hook.
        yield break;
    }
    
    // fragment '6f95af$'
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage5_Fragment_1()
    {
        // The vibrate hook is likewise replaced with empty content.
        yield break;
    }
    
    // fragment '65cf85$'
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage5_Fragment_2()
    {
        // (goto:) -> $optionsEntry
        yield return abort((string)(Vars.optionsEntry));
    }
    
    // initialize and add passage 'ingame'
    private void passage6_Init()
    {
        // The nomouse tag is read outside this file; the story only attaches it to this passage.
        Passages["ingame"] = new Cradle.StoryPassage("ingame", new string[] {
                "nomouse"}, passage6_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage6_Main()
    {
        // story: `[[pause->pause menu]]`
        yield return link("pause", "pause menu");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[crash->crash]]`
        yield return link("crash", "crash");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[endgame->endgame]]`
        yield return link("endgame", "endgame");
    }
    
    // initialize and add passage 'credits'
    private void passage7_Init()
    {
        Passages["credits"] = new Cradle.StoryPassage("credits", new string[] {
                "options-screen"}, passage7_Main);
    }
    
    /// <summary>
    /// Recorded on every visit, unlike optionsEntry, so back from credits follows the most recent
    /// caller, either the end of the game or options.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage7_Main()
    {
        // (set:)
        Vars.creditsEntry = macros1.history()[(Cradle.StoryVar)("last")];
        
        // story: '<BR>'
        yield return lineBreak();
        
        // enchantment (hook: e02040)
        using (Group("hook","e02040"))
        {
            // story: `[[back|e02040$]]`
            yield return link("back", null, () => enchantHook("e02040", Cradle.StoryFormats.Harlowe.HarloweEnchantCommand.Replace, passage7_Fragment_0));
        }
        
        // story: '<BR>'
        yield return lineBreak();
    }
    
    // fragment 'e02040$'
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage7_Fragment_0()
    {
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '	'
        yield return text("\t");
        
        // (if:)
        if (Vars.creditsEntry == (string)("endgame"))
        {
            
            // story: `[[menu load]]`
            yield return abort("menu load");
        }
        else
        {
            
            // story: `[[options]]`
            yield return abort("options");
        }
        
        // story: '<BR>'
        yield return lineBreak();
    }
    
    // initialize and add passage 'crash'
    private void passage8_Init()
    {
        // Retry goes straight back to 'ingame', skipping the controller and sound checks.
        Passages["crash"] = new Cradle.StoryPassage("crash", new string[] {
            }, passage8_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage8_Main()
    {
        // story: `[[retry->ingame]]`
        yield return link("retry", "ingame");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[exit game->menu load]]`
        yield return link("exit game", "menu load");
    }
    
    // initialize and add passage 'endgame'
    private void passage9_Init()
    {
        // Ending the game shows credits, whose back link then goes to 'menu load' because
        // creditsEntry is 'endgame'.
        Passages["endgame"] = new Cradle.StoryPassage("endgame", new string[] {
            }, passage9_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage9_Main()
    {
        // story: `[[credits->credits]]`
        yield return link("credits", "credits");
    }
    
    // initialize and add passage 'pause menu'
    private void passage10_Init()
    {
        Passages["pause menu"] = new Cradle.StoryPassage("pause menu", new string[] {
            }, passage10_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage10_Main()
    {
        // story: `[[resume->ingame]]`
        yield return link("resume", "ingame");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[options->options]]`
        yield return link("options", "options");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[exit game->menu load]]`
        yield return link("exit game", "menu load");
    }
    
    // initialize and add passage 'splash'
    private void passage11_Init()
    {
        // The splash always leads into the sound check intro, which is then recorded as the entry
        // point.
        Passages["splash"] = new Cradle.StoryPassage("splash", new string[] {
            }, passage11_Main);
    }
    
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage11_Main()
    {
        // story: 'OblaNia presents'
        yield return text("OblaNia presents");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue->soundcheck-intro]]`
        yield return link("continue", "soundcheck-intro");
    }
    
    // initialize and add passage 'soundcheck-test'
    private void passage12_Init()
    {
        Passages["soundcheck-test"] = new Cradle.StoryPassage("soundcheck-test", new string[] {
            }, passage12_Main);
    }
    
    /// <summary>
    /// The skip link is embedded from 'soundcheck-skipbutton' so that its target can depend on
    /// detection in one place.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage12_Main()
    {
        // story: 'Which side is the fly on?'
        yield return text("Which side is the fly on?");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[yes->soundcheck-yes]]`
        yield return link("yes", "soundcheck-yes");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[no->soundcheck-no]]`
        yield return link("no", "soundcheck-no");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '{\'soundcheck-skipbutton\'}'
        yield return passage("soundcheck-skipbutton");
    }
    
    // initialize and add passage 'soundcheck-yes'
    private void passage13_Init()
    {
        Passages["soundcheck-yes"] = new Cradle.StoryPassage("soundcheck-yes", new string[] {
            }, passage13_Main);
    }
    
    /// <summary>
    /// Without headphone detection a correct answer may be a guess, so the text hedges.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage13_Main()
    {
        // story: 'Excellent!'
        yield return text("Excellent!");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // (if:)
        if ((bool)Vars.detection)
        {
            
            // story: 'You're ready to play.'
            yield return text("You\'re ready to play.");
        }
        else
        {
            
            // story: 'Unless you guessed...'
            yield return text("Unless you guessed...");
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue = 4->soundcheck-end]]`
        yield return link("continue = 4","soundcheck-end");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '{\'soundcheck-skipbutton\'}'
        yield return passage("soundcheck-skipbutton");
    }
    
    // initialize and add passage 'soundcheck-no'
    private void passage14_Init()
    {
        Passages["soundcheck-no"] = new Cradle.StoryPassage("soundcheck-no", new string[] {
            }, passage14_Main);
    }
    
    /// <summary>
    /// The wording depends on detection: with headphones detected a wrong answer suggests reversed
    /// sides, otherwise a loose plug.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage14_Main()
    {
        // story: 'Hmmm.'
        yield return text("Hmmm.");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // (if:)
        if ((bool)Vars.detection)
        {
            
            // story: 'Are the headphones on backwards?'
            yield return text("Are the headphones on backwards?");
        }
        else
        {
            
            // story: 'Are the headphones plugged in properly?'
            yield return text("Are the headphones plugged in properly?");
        }
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue = 4->soundcheck-test]]`
        yield return link("continue = 4","soundcheck-test");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '{\'soundcheck-skipbutton\'}'
        yield return passage("soundcheck-skipbutton");
    }
    
    // initialize and add passage 'soundcheck-skip'
    private void passage15_Init()
    {
        Passages["soundcheck-skip"] = new Cradle.StoryPassage("soundcheck-skip", new string[] {
            }, passage15_Main);
    }
    
    /// <summary>
    /// Reached only when headphones are not detected, so the skip ends with a reminder rather than
    /// a test.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage15_Main()
    {
        // story: 'Anyway, just make sure your headphones are on properly.'
        yield return text("Anyway, just make sure your headphones are on properly.");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue = 5->soundcheck-end]]`
        yield return link("continue = 5","soundcheck-end");
    }
    
    // initialize and add passage 'soundcheck-end'
    private void passage16_Init()
    {
        Passages["soundcheck-end"] = new Cradle.StoryPassage("soundcheck-end", new string[] {
                "options-screen"}, passage16_Main);
    }
    
    /// <summary>
    /// Tagged options-screen so that returning to options from here does not overwrite
    /// optionsEntry. It leaves for options only when the check was opened from there, otherwise for
    /// the title.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage16_Main()
    {
        // (if:)
        if (Vars.soundcheckEntry == (string)("options"))
        {
            
            // story: `[[options]]`
            yield return abort("options");
        }
        else
        {
            
            // story: `[[title]]`
            yield return abort("title");
        }
    }
    
    // initialize and add passage 'startup'
    private void passage17_Init()
    {
        // The startup tag makes Cradle run this passage when the story starts, before 'begin',
        // which gives detection its default of false.
        Passages["startup"] = new Cradle.StoryPassage("startup", new string[] {
                "startup"}, passage17_Main);
    }
    
    /// <summary>
    /// detection is always forced to false here and is not set anywhere else in this story.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage17_Main()
    {
        // (set:)
        Vars.detection = (Cradle.StoryVar)(false);
        yield break;
    }
    
    // initialize and add passage 'begin'
    private void passage18_Init()
    {
        Passages["begin"] = new Cradle.StoryPassage("begin", new string[] {
            }, passage18_Main);
    }
    
    /// <summary>
    /// Entry passage; it routes immediately, so it never shows any content of its own.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage18_Main()
    {
        // (if:)
        if (!(bool)Vars.doneSoundcheck)
        {
            
            // story: `[[soundcheck-intro]]`
            yield return abort("soundcheck-intro");
        }
        else
        {
            
            // story: `[[title]]`
            yield return abort("title");
        }
    }
    
    // initialize and add passage 'soundcheck-skipbutton'
    private void passage19_Init()
    {
        Passages["soundcheck-skipbutton"] = new Cradle.StoryPassage("soundcheck-skipbutton", new string[] {
            }, passage19_Main);
    }
    
    /// <summary>
    /// With headphones detected, skipping ends the check directly; otherwise it goes through the
    /// reminder screen first.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage19_Main()
    {
        // (if:)
        if ((bool)Vars.detection)
        {
            
            // story: `[[skip->soundcheck-end]]`
            yield return link("skip", "soundcheck-end");
        }
        else
        {
            
            // story: `[[skip->soundcheck-skip]]`
            yield return link("skip", "soundcheck-skip");
        }
    }
    
    // initialize and add passage 'newgame'
    private void passage20_Init()
    {
        Passages["newgame"] = new Cradle.StoryPassage("newgame", new string[] {
            }, passage20_Main);
    }
    
    /// <summary>
    /// The abort stops the passage, so the lines after the goto in each branch are never shown.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage20_Main()
    {
        // (if:)
        if (!(bool)Vars.doneController)
        {
            
            // story: '<BR>'
            yield return lineBreak();
            
            // story: '	'
            yield return text("\t");
            
            // story: `[[controller]]`
            yield return abort("controller");
            
            // story: '<BR>'
            yield return lineBreak();
        }
        else
        {
            
            // story: '<BR>'
            yield return lineBreak();
            
            // story: '	'
            yield return text("\t");
            
            // story: `[[startgame]]`
            yield return abort("startgame");
            
            // story: '<BR>'
            yield return lineBreak();
        }
        
        // story: '<BR>'
        yield return lineBreak();
    }
    
    // initialize and add passage 'controller'
    private void passage21_Init()
    {
        Passages["controller"] = new Cradle.StoryPassage("controller", new string[] {
                "options-screen"}, passage21_Main);
    }
    
    /// <summary>
    /// Tagged options-screen, so coming here from options and going back keeps options' original
    /// back target.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage21_Main()
    {
        // story: 'Choose controller'
        yield return text("Choose controller");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[continue->startgame]]`
        yield return link("continue", "startgame");
        
        // story: '<BR>'
        yield return lineBreak();
        
        // story: `[[back->options]]`
        yield return link("back", "options");
    }
    
    // initialize and add passage 'startgame'
    private void passage22_Init()
    {
        Passages["startgame"] = new Cradle.StoryPassage("startgame", new string[] {
            }, passage22_Main);
    }
    
    /// <summary>
    /// Acts only as a named jump target so that menus can start play without linking to 'ingame'
    /// directly.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage22_Main()
    {
        // story: `[[ingame]]`
        yield return abort("ingame");
    }
    
    // initialize and add passage 'menu load'
    private void passage23_Init()
    {
        Passages["menu load"] = new Cradle.StoryPassage("menu load", new string[] {
            }, passage23_Main);
    }
    
    /// <summary>
    /// Exit paths land here before the title, giving a single place to return to the menu.
    /// </summary>
    private System.Collections.Generic.IEnumerable<Cradle.StoryOutput> passage23_Main()
    {
        // story: `[[title->title]]`
        yield return link("title", "title");
    }
}
