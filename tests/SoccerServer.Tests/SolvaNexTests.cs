/*
 * Exercises the RallaTix layer over XPression through xUnit tests. Each test builds an engine from
 * the shared project file through NewEngine, and most take the SCORE BAR scene through ScoreBar.
 * They then assert what engine, scene, sequencer, controller and track event calls return. Most
 * expected names, counts and frame positions come from that project's contents. The track test
 * instead writes its own small project file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SolvaNex;
using XPression;
using Xunit;

namespace SoccerServer.Tests
{
    public class SolvaNexTests
    {
        /// <summary>
        /// Each call returns a new engine with the shared project loaded. The assertion stops the
        /// test at once if loading returns false.
        /// </summary>
        private static RallaTixEngine NewEngine()
        {
            RallaTixEngine engine = new RallaTixEngine();
            Assert.True(engine.LoadProject(Server.ProjectFile, false));
            return engine;
        }

        /// <summary>
        /// Builds the scene from its own new engine and runs both Init calls before handing it
        /// back. The tag, controller and track tests below all start from this state.
        /// </summary>
        private static RallaTixScene ScoreBar()
        {
            RallaTixScene scene = NewEngine().GetScene("SCORE BAR");
            scene.InitActiveObjectsList();
            scene.InitActiveTrackAnimClips();
            return scene;
        }

        [Fact]
        public void Engine_LoadsAddsActivatesAndClosesProjects()
        {
            RallaTixEngine engine = NewEngine();
            string strOther = Path.Combine(Server.NewFolder(), "Other.xpf");
            File.Copy(Server.ProjectFile, strOther);

            // Loaded-file lookup is expected to ignore case, so the upper-cased path still counts
            // as loaded.
            Assert.True(engine.IsProjectLoaded(Server.ProjectFile.ToUpper()));
            // Loading an already loaded file returns false, while a copy under another path loads.
            Assert.False(engine.LoadProject(Server.ProjectFile, true));
            Assert.True(engine.LoadProject(strOther, true));
            Assert.True(engine.SetActiveProject(engine.GetProject(strOther)));
            Assert.Equal(strOther, engine.ActiveProject.FileName);
            // Adding a path with no file behind it returns false.
            Assert.False(engine.AddProject(Path.Combine(Server.NewFolder(), "Missing.xpf")));

            Assert.True(engine.CloseProject(Server.ProjectFile));
            Assert.False(engine.IsProjectLoaded(Server.ProjectFile));
            // Closing with an empty name succeeds and leaves no active project and no loaded copy,
            // so it acts as close-all here.
            Assert.True(engine.CloseProject(string.Empty));
            Assert.Null(engine.ActiveProject);
            Assert.Null(engine.GetProject(strOther));
        }

        [Fact]
        public void SceneCache_KeepsFoundScenesByLowerCasedName()
        {
            RallaTixEngine engine = NewEngine();
            RallaTixScene scene = engine.GetScene("SCORE BAR", 2, 3);
            // Lookups differing only in case return the same instance. The frame buffer 2 and
            // layer 3 given on the first fetch are kept.
            Assert.Same(scene, engine.GetScene("score bar"));
            Assert.Equal(2, scene.FrameBufferIndex);
            Assert.Equal(3, scene.LayerIndex);
            // A failed lookup logs its failure on every call, not just the first. The overload
            // taking a second name and true logs nothing.
            Assert.Contains("failed to get Scene 'Missing'", Server.Logged(() => Assert.Null(engine.GetScene("Missing"))));
            Assert.Contains("failed to get Scene 'Missing'", Server.Logged(() => engine.GetScene("Missing")));
            Assert.Equal("", Server.Logged(() => Assert.Null(engine.GetScene("Missing", "Quiet", true))));

            // A tagged fetch is cached apart from the untagged one, while GetSceneLocal returns a
            // new instance on each call.
            RallaTixScene tagged = engine.GetSceneWithTag("SCORE BAR", "A", 0, 1);
            Assert.NotSame(scene, tagged);
            Assert.Same(tagged, engine.GetSceneWithTag("SCORE BAR", "A"));
            Assert.NotSame(engine.GetSceneLocal("SCORE BAR"), engine.GetSceneLocal("SCORE BAR", 0, 0));

            Assert.True(engine.FreeSceneWithTag("SCORE BAR", "A"));
            Assert.NotSame(tagged, engine.GetSceneWithTag("SCORE BAR", "A"));
            // FreeScene matches only the lower-cased key, so the upper-case name returns false.
            // The lower-case name frees the scene and clears its Scene reference.
            Assert.False(engine.FreeScene("SCORE BAR"));
            Assert.True(engine.FreeScene("score bar"));
            Assert.Null(scene.Scene);
            scene = engine.GetScene("SCORE BAR");
            // After FreeAllScenes the next fetch builds a new instance.
            engine.FreeAllScenes();
            Assert.NotSame(scene, engine.GetScene("SCORE BAR"));

            engine.GetScene("GoalScorer").SetOnline();
            // ClearAllScenes(true) is expected to leave the online scene no longer online.
            engine.ClearAllScenes(true);
            Assert.False(engine.GetScene("GoalScorer").IsOnline);
        }

        [Fact]
        public void EngineResources_AreLookedUpInTheActiveProject()
        {
            RallaTixEngine engine = NewEngine();
            // A fade built from 10 has duration 10, and the static Ex variant gives null for zero.
            Assert.Equal(10, engine.GetFadeTransition(10).Duration);
            Assert.Null(RallaTixEngine.GetFadeTransitionEx(0));
            Assert.Equal("Sponsor Logo", engine.GetMaterial("sponsor logo").Name);
            // Material and font names match without regard to case, and empty or unknown names
            // give null.
            Assert.Null(engine.GetMaterial(""));
            Assert.Null(engine.GetMaterial("None"));
            Assert.Equal("Arial", engine.GetFont("arial").Name);
            Assert.Null(engine.GetFont("None"));
            // PlayAudio runs between Lock and Unlock and writes one console line on success. An
            // unknown name returns false.
            engine.Lock();
            Assert.Equal("Goal: audio played", Server.Output(() => Assert.True(engine.PlayAudio("goal"))).Trim());
            engine.Unlock();
            Assert.False(engine.PlayAudio("None"));
        }

        [Fact]
        public void Sequencer_ClearItemsDeletesEveryGroupAndItem()
        {
            // The shared project holds two groups and three items, and ClearItems leaves both
            // counts at zero.
            RallaTixSequencer sequencer = NewEngine().BLSequencer;
            Assert.Equal(2, sequencer.GroupCount);
            Assert.Equal(3, sequencer.ItemCount);
            sequencer.ClearItems();
            Assert.Equal(0, sequencer.GroupCount);
            Assert.Equal(0, sequencer.ItemCount);
        }

        [Fact]
        public void Tags_SetTextVisibilityLogosVideosAndFonts()
        {
            RallaTixScene scene = ScoreBar();
            // ScoreBar scenes start with UseLocalXpObjects on. Tag names match without regard to
            // case, and an unknown tag returns false.
            Assert.True(scene.UseLocalXpObjects);
            Assert.True(scene.SetTagText("^team 1", "Arsenal"));
            Assert.Equal("Arsenal", scene.GetTagText("^TEAM 1"));
            Assert.False(scene.SetTagText("^NONE", "x"));
            scene.SetTagVisible("^SHOW TITLE", false);
            Assert.False(scene.TagObject("^SHOW TITLE").Visible);

            string strFolder = Server.NewFolder();
            string strLogo = Server.WriteFile(strFolder, "ARS.png");
            Assert.True(scene.SetTagLogo("^LOGO SPONSOR", strLogo));
            Assert.Equal(strLogo, scene.GetTagLogo("^LOGO SPONSOR"));
            // The folder and code ARS resolve to the ARS.png written above, so the team tag
            // reports the same path as the sponsor tag.
            Assert.True(scene.SetTagTeamLogo("^LOGO TEAM 1", strFolder, "ARS"));
            Assert.Equal(strLogo, scene.GetTagLogo("^LOGO TEAM 1"));
            // A path with no file behind it returns false.
            Assert.False(scene.SetTagLogo("^LOGO TEAM 2", Path.Combine(strFolder, "Missing")));
            Assert.True(scene.SetTagTeamVideo("^VIDEO LEAGUE", strFolder, "ARS"));
            // The video tag's shader reports the file under its Video property.
            Assert.Equal(strLogo, scene.ShaderFile("^VIDEO LEAGUE", "Video"));

            xpMaterial mat = NewEngine().GetMaterial("Sponsor Logo");
            // The material is set on a scene from a separate ScoreBar call. The calls after it run
            // with local objects off, covering the other branch.
            Assert.True(ScoreBar().SetTagLogoMat("^LOGO SPONSOR", mat));
            scene.UseLocalXpObjects = false;
            Assert.True(scene.SetTagLogo("^LOGO TEAM 2", strLogo));
            Assert.True(scene.SetTagVideo("^VIDEO LEAGUE", strLogo));

            xpFont font = NewEngine().GetFont("Arial");
            scene.UseLocalXpObjects = true;
            // Set then append builds CUP FINAL. SetTagTextFont keeps that text while making the
            // passed font current, and a null font returns false.
            Assert.True(scene.SetTagTextWithFont("^TITLE", font, "CUP"));
            Assert.True(scene.AppendTagTextWithFont("^TITLE", font, " FINAL"));
            scene.UseLocalXpObjects = false;
            Assert.True(scene.SetTagTextFont("^TITLE", font));
            Assert.Equal("CUP FINAL", scene.GetTagText("^TITLE"));
            Assert.Same(font, scene.TagTextObject("^TITLE").CurrentFont);
            Assert.False(scene.SetTagTextFont("^TITLE", null));
        }

        /// <summary>
        /// 400x200 sorts as Wide, 200x190 still counts as Square and 100x200 as Narrow. The zero
        /// case expects Wide.
        /// </summary>
        [Theory]
        [InlineData(400, 200, RallaTixScene.LogoWidthType.Wide)]
        [InlineData(200, 190, RallaTixScene.LogoWidthType.Square)]
        [InlineData(100, 200, RallaTixScene.LogoWidthType.Narrow)]
        [InlineData(0, 0, RallaTixScene.LogoWidthType.Wide)]
        public void SetTagLogo_SortsTheLogoByItsWidth(int nWidth, int nHeight, RallaTixScene.LogoWidthType eType)
        {
            string strLogo = Server.WriteFile(Server.NewFolder(), "logo.png");
            // Only non-zero sizes overwrite the file with a PNG of that size. In the zero case the
            // file stays as Server.WriteFile left it.
            if (nWidth > 0)
            {
                using (Bitmap bitmap = new Bitmap(nWidth, nHeight))
                {
                    bitmap.Save(strLogo, ImageFormat.Png);
                }
            }

            RallaTixScene scene = ScoreBar();
            Assert.True(scene.SetTagLogo("^LOGO SPONSOR", strLogo));
            Assert.Equal(eType, scene.LastTagLogoWidthType);
        }

        [Fact]
        public void TagObject_FollowsParentChildPaths()
        {
            RallaTixScene scene = ScoreBar();
            // Paths split on the bar character walk from parent to child. One missing step in the
            // middle makes the whole lookup null.
            Assert.Equal("^LOGO SPONSOR", scene.TagObject("^SHOW SPONSOR|sponsor panel|^LOGO SPONSOR").Name);
            Assert.Null(scene.TagObject("^SHOW SPONSOR|None|^LOGO SPONSOR"));

            xpBaseObject clock = scene.TagObject("Clock");
            // Child names match without regard to case, so ^time ext finds ^TIME EXT.
            xpBaseObject time = scene.GetXpChildByName(clock, "^time");
            Assert.Equal("^TIME EXT", scene.GetXpChildByName(clock, "^time ext").Name);
            // The kept child stays visible, while ^TIME ADDED, another child sharing the ^TIME
            // prefix, is hidden.
            scene.HideAllChildrenExcept(clock, time, "^TIME ");
            Assert.True(time.Visible);
            Assert.False(scene.TagObject("^TIME ADDED").Visible);
            // The first active tag object is ^TIME, and an index past the end gives null instead
            // of throwing.
            Assert.Equal("^TIME", scene.GetActiveTagObject(0).Name);
            Assert.Null(scene.GetActiveTagObject(999));
        }

        [Fact]
        public void Playout_PutsScenesOnAndOffAir()
        {
            RallaTixScene scene = ScoreBar();
            // In this project the on animation ends at frame 30 and the off animation at 50, as
            // the director position shows after each call.
            Assert.True(scene.SetOnlineAnim(true, true));
            Assert.True(scene.IsOnline);
            Assert.Equal(30, scene.SceneDirector.Position);
            Assert.True(scene.SetOfflineAnim(true));
            Assert.False(scene.IsOnline);
            Assert.Equal(50, scene.SceneDirector.Position);

            Assert.True(scene.SetOnlineFade());
            Assert.Equal(30, scene.SceneDirector.Position);
            Assert.True(scene.SetOfflineFade());
            Assert.False(scene.IsOnline);

            // Explicit frames play 0 to 30 and then 30 to 50. A fade transition built by the
            // static helper is also accepted.
            Assert.True(scene.SetOnline(0, 30));
            Assert.True(scene.SetOffline(30, 50));
            Assert.False(scene.IsOnline);
            Assert.True(scene.SetOnline(RallaTixEngine.GetFadeTransitionEx(5)));
            Assert.True(scene.SetOffline());

            // FadeOff and FadeOn over 10 frames leave the scene alpha at 0 and then at 100.
            scene.FadeOff(10, true);
            Assert.Equal(0.0, scene.Scene.Alpha);
            scene.FadeOn(10, true);
            Assert.Equal(100.0, scene.Scene.Alpha);
            // Play with a start of 70 and an end of 60 leaves the director at 60.
            scene.Play(70, 60, true);
            Assert.Equal(60, scene.SceneDirector.Position);
            scene.WaitFor(60, 70);
        }

        [Fact]
        public void AnimControllers_PlayOnlyWhereTheyHaveSomewhereToGo()
        {
            RallaTixScene scene = ScoreBar();
            // ^MSG has a controller for the forward direction only. The RallaTix lookup ignores
            // case, and an unknown name gives null.
            Assert.NotNull(scene.GetAnimControllerWithDir("^MSG", true));
            Assert.Null(scene.GetAnimControllerWithDir("^MSG", false));
            Assert.NotNull(scene.GetRallaTixAnimControllerWithDir("^msg", true));
            Assert.Null(scene.GetRallaTixAnimController("^NONE"));

            RallaTixAnimController msg = scene.GetRallaTixAnimController("^MSG");
            // A first forward play moves ^MSG to 20, and a second has nowhere to go, so it returns
            // false and prints nothing. PlayForced runs anyway, back to 0 or to the given end
            // frame 10.
            Assert.True(msg.Play(true, true));
            Assert.Equal(20, msg.Position);
            Assert.Equal("", Server.Output(() => Assert.False(msg.Play(true, false))));
            Assert.True(msg.PlayForced(false, true));
            Assert.Equal(0, msg.Position);
            Assert.True(msg.PlayForced(true, 5, 10, false));
            Assert.Equal(10, msg.Controller.Position);
        }

        [Fact]
        public void TrackClips_AreFoundByNameTrackAndType()
        {
            RallaTixScene scene = ScoreBar();
            // Clip names match without regard to case, and @ON is 30 frames with no reverse-only
            // clip. ^goal is an event at 60, while an animation name is not found as an event.
            Assert.Equal(30, scene.GetTrackAnimClip("@on").Duration);
            Assert.NotNull(scene.GetTrackAnimClip("^PULSE"));
            Assert.Null(scene.GetTrackAnimClipRevDirOnly("@ON"));
            Assert.Equal(60, scene.GetTrackEvent("^goal").Position);
            Assert.Null(scene.GetTrackEvent("@ON"));

            xpSceneDirectorTrack track = null;
            scene.SceneDirector.GetTrack(1, ref track);
            // Disabling by list turns off track 1 and leaves no active ID clips named @SCENE. The
            // single-name overload turns it back on.
            scene.EnableAnimTrack(false, new List<string> { "@scene" });
            Assert.False(track.Enabled);
            Assert.Empty(RallaTixTrackEvent.GetActiveClipsOnTracks(scene, "@SCENE", SceneDirectorClipType.ID));
            scene.EnableAnimTrack(true, "@SCENE");
            Assert.True(track.Enabled);

            string strProject = Path.Combine(Server.NewFolder(), "Tracks.xpf");
            // Two tracks whose names differ only in case each keep their own clip, so both @ON and
            // @OFF are found.
            File.WriteAllText(strProject, "<project><scene name=\"Tracks\"><track name=\"Main\"><clip name=\"@ON\" type=\"Animation\" position=\"0\" length=\"30\" /></track>"
                + "<track name=\"MAIN\"><clip name=\"@OFF\" type=\"Animation\" position=\"30\" length=\"20\" /></track></scene></project>");
            RallaTixEngine engine = new RallaTixEngine();
            Assert.True(engine.LoadProject(strProject, false));
            RallaTixScene tracks = engine.GetScene("Tracks");
            tracks.InitActiveTrackAnimClips();
            Assert.NotNull(tracks.GetTrackAnimClip("@ON"));
            Assert.NotNull(tracks.GetTrackAnimClip("@OFF"));
        }

        [Fact]
        public void TrackEvents_AreClassedByTheirNames()
        {
            RallaTixScene scene = ScoreBar();
            List<RallaTixTrackEvent> lstEvents = RallaTixTrackEvent.GetTrackEvents(scene);
            // The score bar's events come back as On, Off and Loop in that order. The Off lookup
            // returns OffEvent1, and None matches nothing.
            Assert.Equal(new List<TrackEventType> { TrackEventType.On, TrackEventType.Off, TrackEventType.Loop }, lstEvents.ConvertAll(e => e.Type));
            Assert.Equal("OffEvent1", RallaTixTrackEvent.GetTrackEventFromList(TrackEventType.Off, lstEvents).Name);
            Assert.Null(RallaTixTrackEvent.GetTrackEventFromList(TrackEventType.None, lstEvents));

            // Four event clips exist, but the one named marker is not a track event. The @OFF
            // animation clip has type None, and Main holds two active animation clips.
            List<xpSceneDirectorClip> lstEventClips = RallaTixTrackEvent.GetClips(scene, SceneDirectorClipType.EventClip);
            Assert.Equal(4, lstEventClips.Count);
            Assert.False(RallaTixTrackEvent.IsTrackEvent(RallaTixTrackEvent.GetClipFromList("marker", lstEventClips)));
            Assert.Equal(TrackEventType.None, RallaTixTrackEvent.GetTrackEventType(RallaTixTrackEvent.GetClip(scene, SceneDirectorClipType.Animation, "@OFF")));
            Assert.Equal(2, RallaTixTrackEvent.GetActiveClipsOnTracks(scene, "Main", SceneDirectorClipType.Animation).Count);
        }
    }
}
