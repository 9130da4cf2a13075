/*
 * Checks the small UI, audio and enum helpers through the running menus and game. It covers
 * keyboard and pointer selection sounds, per-platform deactivation and cursor hiding. It also
 * covers stereo car channels, hit effects on the engine and mixer, asynchronous stereo clip
 * loading, and the enum extensions.
 */
using System;
using OblaNia.BlindDrive;
using OblaNia.BlindDrive.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static BlindDrive.Tests.Play;

namespace BlindDrive.Tests
{
    /// <summary>UI, audio and enum helpers, as the running game uses them.</summary>
    public class HelperTests
    {
        [Fact]
        public void UiHelpers_NavigateSound_HighlightFix_PlatformSpecific_NoMouse()
        {
            MainMenu();
            var newGame = Menu.MainMenu.MainMenu_ButtonNewGame;
            // The first arrow press only focuses the default button; later presses move the focus
            // and play the navigate sound.
            Press(KeyCode.DownArrow);   // nothing selected: the default button gets the focus
            Assert.Same(newGame.gameObject, EventSystem.current.currentSelectedGameObject);
            Sounds.Clear();
            Press(KeyCode.DownArrow);   // moving on plays the navigate sound
            Assert.NotSame(newGame.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(Heard("ui-navigate"));
            Sounds.Clear();
            var fix = newGame.GetComponent<HighlightFix>();
            // Hovering selects the button without the navigate sound, and leaving clears the
            // selection.
            fix.OnPointerEnter(null);   // the pointer selects, silently
            Assert.Same(newGame.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.False(Heard("ui-navigate"));
            fix.OnPointerExit(null);
            Assert.Null(EventSystem.current.currentSelectedGameObject);

            // Adding PlatformSpecific deactivates its object here.
            var notMobile = new GameObject("not-for-mobile");
            notMobile.AddComponent<PlatformSpecific>();
            Assert.False(notMobile.activeSelf);

            Assert.False(Menu.MouseAutoHide);
            Link("newgame");
            To("ingame", 3);
            // Mouse auto-hide is off in the menus and switches on, hiding the cursor, once the
            // game passage is reached.
            Assert.True(Menu.MouseAutoHide && !Cursor.visible);   // `nomouse` passage
        }

        [Fact]
        public void AudioHelpers_CarPannedToItsSide_CurveTransitions_StereoRefWithExtension()
        {
            InGame("coast");
            Run(4f);
            var car = CarOn(Side.Left);
            Run(2.2f);
            var channel = Game.current.CarSfxPoolStereo.LastChannelUsedStereo;
            Assert.True(channel.isPlaying && channel.L.clip.name == car.DriveClipName);
            // Setting isLeftHanded swaps the clips so L plays the "-R" recording, and Pan(Left)
            // then flips the pans.
            Assert.Equal((1f, -1f), (channel.L.panStereo, channel.R.panStereo));   // a left car mirrors the recording
            channel.isLeftHanded = true;
            Assert.EndsWith("-R", channel.L.clip.name);
            channel.Pan(Side.Left);
            Assert.Equal((-1f, 1f), (channel.L.panStereo, channel.R.panStereo));

            var engine = GameObject.Find("player/sfx/sfxEngineLoop").GetComponent<AudioSource>();
            // Within 0.5 s the hit lowers the engine pitch and the ambience volume, and by 1.5 s
            // the pitch is back to 1.
            Game.current.RegisterHit(null, Side.Left);   // the hit set dips the engine pitch and a mixer parameter
            Run(0.5f);
            Assert.True(engine.pitch < 0.95f);
            Assert.True(Game.current.Mixer.GetFloat("ambienceVolume", out var volume) && volume < -1f);
            Run(1f);
            Assert.Equal(1f, engine.pitch, 2);

            var loader = new AudioClipStereoRef { L = "sounds/cars/truck-pass-2-L.wav", R = "sounds/cars/truck-pass-2-R.wav" }.Load();
            EngineHost.RegisterResource("horn", Scenes.Clip("horn", 1f));   // at the resources root
            var root = new AudioClipStereoRef { L = "horn.wav", R = "horn.wav" }.Load();
            // Load does not finish at once; the clips are ready after a step. CreateClip names
            // them without folder or extension.
            Assert.False(loader.IsReady);
            Run(0.1f);
            Assert.True(loader.IsReady);
            Assert.Equal("truck-pass-2-R", loader.CreateClip().R.name);
            Assert.Equal("horn", root.CreateClip().L.name);
        }

        [Fact]
        public void EnumHelpers_InAndHasFlag()
        {
            Assert.True(ControllerType.Tilt.In(ControllerType.Keyboard, ControllerType.Tilt));
            Assert.False(ControllerType.Dummy.In(ControllerType.Keyboard, ControllerType.Tilt));
            Assert.False(Side.Left.In(ControllerType.Keyboard));   // same number, other enum
            Assert.True(EnumExtensions.HasFlag(Platform.Mobile, Platform.Mobile));
            Assert.False(EnumExtensions.HasFlag((Platform)0, Platform.Mobile));
            Assert.Equal(new Enum[] { Platform.Mobile }, Platform.Mobile.GetFlags());
            Assert.Equal(new Enum[] { Platform.Mobile }, Platform.Mobile.GetIndividualFlags());
        }
    }
}
