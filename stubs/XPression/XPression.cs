// A stand-in for the XPression graphics engine, not a renderer. It holds only the types and
// members that the project's files call. Its engine loads a placeholder project from a plain XML
// file, keeps what the code sets and writes one line to standard output for each change, starting
// with the scene's name. No time passes: a played range stands at its end at once, and online and
// offline take effect at once.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace XPression
{
    public enum PlayDirection
    {
        Forward,
        Reverse
    }

    public enum SceneDirectorClipType
    {
        Animation,
        ID,
        EventClip
    }

    internal static class Names
    {
        public static bool Same(string strName1, string strName2)
        {
            return string.Compare(strName1, strName2, true) == 0;
        }

        public static T Find<T>(List<T> lstItems, string strName, Func<T, string> getName) where T : class
        {
            return lstItems.Find(item => Same(getName(item), strName));
        }

        public static bool Get<T>(List<T> lstItems, int nIndex, out T item) where T : class
        {
            item = (nIndex >= 0 && nIndex < lstItems.Count) ? lstItems[nIndex] : null;
            return item != null;
        }

        public static string Attr(XElement xel, string strName, string strDefault)
        {
            XAttribute xat = xel.Attribute(strName);
            return xat != null ? xat.Value : strDefault;
        }

        public static void Show(string strOwner, string strChange)
        {
            Console.WriteLine(strOwner + ": " + strChange);
        }
    }

    /// <summary>
    /// Every new xpEngine attaches to the one engine state, as clients of one running engine do.
    /// Scene, material, font and audio lookups search the active project.
    /// </summary>
    public class xpEngine
    {
        private static List<xpProject> s_lstProjects = new List<xpProject>();
        private static xpProject s_activeProject = null;
        private static xpSequencer s_sequencer = new xpSequencer();

        /// <summary>
        /// Only prints a line, whereas XPression shows or hides its own user interface.
        /// </summary>
        public void ShowGUI(bool bShow)
        {
            Names.Show("XPression", "ShowGUI " + bShow);
        }

        /// <summary>
        /// Always gives the same fixed numbers and true, not the version of an installed XPression
        /// engine.
        /// </summary>
        public bool GetVersionInformation(out int nMajor, out int nMinor, out int nRevision, out string strBuild)
        {
            nMajor = 5;
            nMinor = 5;
            nRevision = 2700;
            strBuild = "stand-in";
            return true;
        }

        public bool LoadProject(string strFileName)
        {
            xpProject project = xpProject.Load(strFileName);
            if (project == null)
            {
                return false;
            }

            s_lstProjects.Clear();
            s_sequencer.Groups.Clear();
            addProject(project, true);
            return true;
        }

        public bool AddProject(string strFileName, bool bMakeActive)
        {
            xpProject project = xpProject.Load(strFileName);
            if (project == null)
            {
                return false;
            }

            addProject(project, bMakeActive || s_activeProject == null);
            return true;
        }

        private void addProject(xpProject project, bool bMakeActive)
        {
            s_lstProjects.Add(project);
            s_sequencer.Groups.AddRange(project.Groups);
            if (bMakeActive)
            {
                s_activeProject = project;
            }
        }

        public void CloseProject()
        {
            RemoveProject(s_activeProject);
        }

        public bool RemoveProject(xpProject project)
        {
            if (!s_lstProjects.Remove(project))
            {
                return false;
            }

            s_sequencer.Groups.RemoveAll(grp => project.Groups.Contains(grp));
            if (s_activeProject == project)
            {
                s_activeProject = null;
            }

            return true;
        }

        public int ProjectCount
        {
            get { return s_lstProjects.Count; }
        }

        public bool GetProject(int nIndex, out xpProject project)
        {
            return Names.Get(s_lstProjects, nIndex, out project);
        }

        public bool SetActiveProject(xpProject project)
        {
            if (!s_lstProjects.Contains(project))
            {
                return false;
            }

            s_activeProject = project;
            return true;
        }

        public xpProject ActiveProject
        {
            get { return s_activeProject; }
        }

        public string ProjectFileName
        {
            get { return s_activeProject != null ? s_activeProject.FileName : null; }
        }

        private List<T> active<T>(Func<xpProject, List<T>> getList)
        {
            return s_activeProject != null ? getList(s_activeProject) : new List<T>();
        }

        public int SceneCount
        {
            get { return active(p => p.Scenes).Count; }
        }

        public string GetSceneName(int nIndex)
        {
            xpScene scene = null;
            return Names.Get(active(p => p.Scenes), nIndex, out scene) ? scene.Name : null;
        }

        public bool SceneExistsByName(string strName)
        {
            return Names.Find(active(p => p.Scenes), strName, s => s.Name) != null;
        }

        /// <summary>
        /// The stand-in looks scenes up by name whether or not bTagged is set.
        /// </summary>
        public bool GetSceneByName(string strName, ref xpScene scene, bool bTagged)
        {
            scene = Names.Find(active(p => p.Scenes), strName, s => s.Name);
            return scene != null;
        }

        public bool MaterialExistsByName(string strName)
        {
            return Names.Find(active(p => p.Materials), strName, m => m.Name) != null;
        }

        public bool GetMaterialByName(string strName, ref xpMaterial material)
        {
            material = Names.Find(active(p => p.Materials), strName, m => m.Name);
            return material != null;
        }

        public bool GetFontByName(string strName, ref xpFont font)
        {
            font = Names.Find(active(p => p.Fonts), strName, f => f.Name);
            return font != null;
        }

        public bool GetAudioFileByName(string strName, ref xpAudioFile audio)
        {
            audio = Names.Find(active(p => p.AudioFiles), strName, a => a.Name);
            return audio != null;
        }

        public bool GetTransitionFactory(int nIndex, out xpTransitionFactory factory)
        {
            return Names.Get(active(p => p.TransitionFactories), nIndex, out factory);
        }

        public xpSequencer Sequencer
        {
            get { return s_sequencer; }
        }

        /// <summary>
        /// Nothing is drawn, so there is nothing to hold back.
        /// </summary>
        public void Lock()
        {
        }

        public void UnLock()
        {
        }
    }

    /// <summary>
    /// A project read from the placeholder XML file: scenes with their objects, anim controllers
    /// and tracks, and the materials, fonts, audio files, transitions and sequencer groups.
    /// </summary>
    public class xpProject
    {
        internal List<xpScene> Scenes = new List<xpScene>();
        internal List<xpMaterial> Materials = new List<xpMaterial>();
        internal List<xpFont> Fonts = new List<xpFont>();
        internal List<xpAudioFile> AudioFiles = new List<xpAudioFile>();
        internal List<xpTransitionFactory> TransitionFactories = new List<xpTransitionFactory>();
        internal List<xpTakeItemGroup> Groups = new List<xpTakeItemGroup>();

        public string FileName { get; private set; }

        internal static xpProject Load(string strFileName)
        {
            XElement xelProject;
            try
            {
                xelProject = XElement.Load(strFileName);
            }
            catch (Exception ex)
            {
                Names.Show("XPression", "unable to load '" + strFileName + "'. Reason: " + ex.Message);
                return null;
            }

            xpProject project = new xpProject();
            project.FileName = strFileName;
            foreach (XElement xel in xelProject.Elements())
            {
                string strName = Names.Attr(xel, "name", string.Empty);
                switch (xel.Name.LocalName)
                {
                    case "scene":
                        project.Scenes.Add(new xpScene(xel));
                        break;
                    case "material":
                        project.Materials.Add(new xpMaterial(xel, "material " + strName));
                        break;
                    case "font":
                        project.Fonts.Add(new xpFont(strName));
                        break;
                    case "audio":
                        project.AudioFiles.Add(new xpAudioFile(strName));
                        break;
                    case "transitions":
                        project.TransitionFactories.Add(new xpTransitionFactory(xel));
                        break;
                    case "takegroup":
                        project.Groups.Add(new xpTakeItemGroup(xel));
                        break;
                }
            }

            return project;
        }
    }

    public class xpScene
    {
        private List<xpBaseObject> m_lstObjects = new List<xpBaseObject>();
        private List<xpAnimController> m_lstControllers = new List<xpAnimController>();
        private xpSceneDirector m_director;

        internal xpScene(XElement xelScene)
        {
            Name = Names.Attr(xelScene, "name", string.Empty);
            Alpha = 100.0;
            m_director = new xpSceneDirector(Name);
            foreach (XElement xel in xelScene.Elements())
            {
                if (xel.Name.LocalName == "controller")
                {
                    m_lstControllers.Add(new AnimController(xel, Name));
                }
                else if (xel.Name.LocalName == "track")
                {
                    m_director.Tracks.Add(new xpSceneDirectorTrack(xel, Name));
                }
                else
                {
                    xpBaseObject.Load(xel, Name, null, m_lstObjects);
                }
            }
        }

        public string Name { get; private set; }
        public bool IsOnline { get; private set; }
        public double Alpha { get; private set; }

        public xpSceneDirector SceneDirector
        {
            get { return m_director; }
        }

        /// <summary>
        /// The objects of every level, parents before their children.
        /// </summary>
        public int ObjectCount
        {
            get { return m_lstObjects.Count; }
        }

        public bool GetObject(int nIndex, out xpBaseObject obj)
        {
            return Names.Get(m_lstObjects, nIndex, out obj);
        }

        public bool ObjectExistsByName(string strName)
        {
            return Names.Find(m_lstObjects, strName, o => o.Name) != null;
        }

        public bool GetObjectByName(string strName, out xpBaseObject obj)
        {
            obj = Names.Find(m_lstObjects, strName, o => o.Name);
            return obj != null;
        }

        public int AnimControllerCount
        {
            get { return m_lstControllers.Count; }
        }

        public bool GetAnimController(int nIndex, ref xpAnimController controller)
        {
            return Names.Get(m_lstControllers, nIndex, out controller);
        }

        public bool AnimControllerExistsByName(string strName)
        {
            return Names.Find(m_lstControllers, strName, c => c.Name) != null;
        }

        public bool GetAnimControllerByName(string strName, ref xpAnimController controller)
        {
            controller = Names.Find(m_lstControllers, strName, c => c.Name);
            return controller != null;
        }

        /// <summary>
        /// The stand-in does not use nOption.
        /// </summary>
        public bool SetOnline(int nFrameBuffer, int nLayer, int nOption, xpTransition transition)
        {
            IsOnline = true;
            Names.Show(Name, "online framebuffer " + nFrameBuffer + " layer " + nLayer + (transition != null ? " with " + transition.Name : string.Empty));
            return true;
        }

        public bool SetOffline(xpTransition transition)
        {
            IsOnline = false;
            Names.Show(Name, "offline" + (transition != null ? " with " + transition.Name : string.Empty));
            return true;
        }

        /// <summary>
        /// Sets the alpha at once and ignores nDuration, nDelay and bWait, whereas XPression fades
        /// over the given duration.
        /// </summary>
        public bool FadeTo(double fAlpha, int nDuration, int nDelay, bool bWait)
        {
            Alpha = fAlpha;
            Names.Show(Name, "alpha " + fAlpha);
            return true;
        }
    }

    /// <summary>
    /// A scene object: "text" elements give text objects; "image" and "group" elements give plain
    /// objects. An object with a material attribute gets its own copy of that material with the
    /// shader named in its shader attribute.
    /// </summary>
    public class xpBaseObject
    {
        protected string m_strScene;
        private bool m_bVisible = true;
        private xpMaterial m_material;
        private List<xpBaseObject> m_lstChildren = new List<xpBaseObject>();
        private xpBaseObject m_parent;

        internal static void Load(XElement xel, string strScene, xpBaseObject parent, List<xpBaseObject> lstObjects)
        {
            xpBaseObject obj = xel.Name.LocalName == "text" ? new xpTextObject() : new xpBaseObject();
            obj.m_strScene = strScene;
            obj.Name = Names.Attr(xel, "name", string.Empty);
            obj.m_parent = parent;
            if (xel.Attribute("material") != null)
            {
                obj.m_material = new xpMaterial(xel.Attribute("material").Value, Names.Attr(xel, "shader", "Texture2D"), strScene + ": " + obj.Name);
            }

            lstObjects.Add(obj);
            if (parent != null)
            {
                parent.m_lstChildren.Add(obj);
            }

            foreach (XElement xelChild in xel.Elements())
            {
                Load(xelChild, strScene, obj, lstObjects);
            }
        }

        public string Name { get; private set; }

        public bool Visible
        {
            get { return m_bVisible; }
            set
            {
                m_bVisible = value;
                Names.Show(m_strScene, Name + " visible " + value);
            }
        }

        public bool GetFirstChild(out xpBaseObject child)
        {
            return Names.Get(m_lstChildren, 0, out child);
        }

        public bool GetNextSibling(out xpBaseObject sibling)
        {
            sibling = null;
            return m_parent != null && Names.Get(m_parent.m_lstChildren, m_parent.m_lstChildren.IndexOf(this) + 1, out sibling);
        }

        public bool GetMaterial(int nIndex, out xpMaterial material)
        {
            material = (nIndex == 0) ? m_material : null;
            return material != null;
        }

        public bool SetMaterial(int nIndex, xpMaterial material)
        {
            if (nIndex != 0)
            {
                return false;
            }

            m_material = material;
            Names.Show(m_strScene, Name + " material " + (material != null ? material.Name : "none"));
            return true;
        }
    }

    public class xpTextObject : xpBaseObject
    {
        private string m_strText = string.Empty;
        private xpFont m_font;

        public string Text
        {
            get { return m_strText; }
            set
            {
                m_strText = value ?? string.Empty;
                Names.Show(m_strScene, Name + " text \"" + m_strText + "\"");
            }
        }

        public xpFont CurrentFont
        {
            get { return m_font; }
            set
            {
                m_font = value;
                Names.Show(m_strScene, Name + " font " + (value != null ? value.Name : "none"));
            }
        }

        public bool AppendToLine(int nLine, string strText)
        {
            List<string> lstLines = new List<string>(m_strText.Split('\n'));
            while (lstLines.Count <= nLine)
            {
                lstLines.Add(string.Empty);
            }

            lstLines[nLine] += strText;
            Text = string.Join("\n", lstLines.ToArray());
            return true;
        }

        /// <summary>
        /// Prints the alpha but stores nothing and ignores the timing arguments, unlike the scene's
        /// FadeTo, which keeps the value.
        /// </summary>
        public bool FadeTo(double fAlpha, int nDuration, int nDelay, bool bWait)
        {
            Names.Show(m_strScene, Name + " alpha " + fAlpha);
            return true;
        }
    }

    public class xpMaterial
    {
        private List<xpBaseShader> m_lstShaders = new List<xpBaseShader>();

        internal xpMaterial(XElement xel, string strOwner)
            : this(Names.Attr(xel, "name", string.Empty), Names.Attr(xel, "shader", "Texture2D"), strOwner)
        {
        }

        internal xpMaterial(string strName, string strShader, string strOwner)
        {
            Name = strName;
            m_lstShaders.Add(new xpBaseShader(strShader, strOwner));
        }

        public string Name { get; private set; }

        public bool ShaderExistsByName(string strName)
        {
            return Names.Find(m_lstShaders, strName, s => s.Name) != null;
        }

        public bool GetShaderByName(string strName, ref xpBaseShader shader)
        {
            shader = Names.Find(m_lstShaders, strName, s => s.Name);
            return shader != null;
        }
    }

    public class xpBaseShader
    {
        private string m_strOwner;

        internal xpBaseShader(string strName, string strOwner)
        {
            Name = strName;
            FileName = string.Empty;
            m_strOwner = strOwner;
        }

        public string Name { get; private set; }
        public string FileName { get; private set; }

        public bool SetFileName(string strFileName)
        {
            FileName = strFileName;
            Console.WriteLine(m_strOwner + " " + Name + " file " + strFileName);
            return true;
        }
    }

    public class xpFont
    {
        internal xpFont(string strName)
        {
            Name = strName;
        }

        public string Name { get; private set; }
    }

    public class xpAudioFile
    {
        internal xpAudioFile(string strName)
        {
            Name = strName;
        }

        public string Name { get; private set; }

        public bool Play()
        {
            Names.Show(Name, "audio played");
            return true;
        }
    }

    public class xpTransition
    {
        internal xpTransition(string strName)
        {
            Name = strName;
        }

        public string Name { get; private set; }
        public int Duration { get; set; }
    }

    /// <summary>
    /// Makes a new transition of the named kind on each call.
    /// </summary>
    public class xpTransitionFactory
    {
        private List<string> m_lstNames = new List<string>();

        internal xpTransitionFactory(XElement xelFactory)
        {
            foreach (XElement xel in xelFactory.Elements("transition"))
            {
                m_lstNames.Add(Names.Attr(xel, "name", string.Empty));
            }
        }

        public bool GetTransition(int nIndex, out xpTransition transition)
        {
            transition = (nIndex >= 0 && nIndex < m_lstNames.Count) ? new xpTransition(m_lstNames[nIndex]) : null;
            return transition != null;
        }
    }

    public interface xpAnimController
    {
        string Name { get; }
        PlayDirection PlayDirection { get; }
        PlayDirection CurrentDirection { get; }
        int Length { get; }
        int Position { get; set; }
        bool PlayRange(int nStart, int nEnd);
    }

    internal class AnimController : xpAnimController
    {
        private string m_strScene;
        private int m_nPosition = 0;

        internal AnimController(XElement xel, string strScene)
        {
            m_strScene = strScene;
            Name = Names.Attr(xel, "name", string.Empty);
            Length = int.Parse(Names.Attr(xel, "length", "0"));
            PlayDirection = (PlayDirection)Enum.Parse(typeof(PlayDirection), Names.Attr(xel, "direction", "Forward"), true);
            CurrentDirection = PlayDirection;
        }

        public string Name { get; private set; }
        public PlayDirection PlayDirection { get; private set; }
        public PlayDirection CurrentDirection { get; private set; }
        public int Length { get; private set; }

        public int Position
        {
            get { return m_nPosition; }
            set
            {
                m_nPosition = value;
                Names.Show(m_strScene, Name + " position " + value);
            }
        }

        public bool PlayRange(int nStart, int nEnd)
        {
            // The position jumps straight to nEnd, so a caller polling Position sees the range
            // finished at once.
            CurrentDirection = (nEnd < nStart) ? PlayDirection.Reverse : PlayDirection.Forward;
            m_nPosition = nEnd;
            Names.Show(m_strScene, Name + " played " + nStart + " to " + nEnd);
            return true;
        }
    }

    public class xpSceneDirector
    {
        private string m_strScene;
        private double m_fPosition = 0.0;
        internal List<xpSceneDirectorTrack> Tracks = new List<xpSceneDirectorTrack>();

        internal xpSceneDirector(string strScene)
        {
            m_strScene = strScene;
        }

        public double Position
        {
            get { return m_fPosition; }
            set
            {
                m_fPosition = value;
                Names.Show(m_strScene, "director position " + value);
            }
        }

        public int TrackCount
        {
            get { return Tracks.Count; }
        }

        public bool GetTrack(int nIndex, ref xpSceneDirectorTrack track)
        {
            return Names.Get(Tracks, nIndex, out track);
        }

        /// <summary>
        /// bLoop is ignored, and the director stands at nEnd at once rather than playing or
        /// looping.
        /// </summary>
        public bool PlayRange(int nStart, int nEnd, bool bLoop)
        {
            m_fPosition = nEnd;
            Names.Show(m_strScene, "director played " + nStart + " to " + nEnd);
            return true;
        }

        /// <summary>
        /// Plays on to the end of the last clip. The stand-in does not use nSpeed.
        /// </summary>
        public bool Play(bool bWait, int nSpeed)
        {
            int nEnd = 0;
            foreach (xpSceneDirectorTrack track in Tracks)
            {
                foreach (xpSceneDirectorClip clip in track.Clips)
                {
                    nEnd = Math.Max(nEnd, clip.Position + clip.Duration);
                }
            }

            // bWait is ignored, and play runs from the current position cut to whole frames.
            return PlayRange((int)m_fPosition, nEnd, false);
        }

        public bool Play(bool bWait)
        {
            return Play(bWait, 0);
        }

        /// <summary>
        /// Does nothing and reports success, since nothing is ever playing here.
        /// </summary>
        public bool Stop()
        {
            return true;
        }
    }

    public class xpSceneDirectorTrack
    {
        private string m_strScene;
        private bool m_bEnabled;
        internal List<xpSceneDirectorClip> Clips = new List<xpSceneDirectorClip>();

        internal xpSceneDirectorTrack(XElement xelTrack, string strScene)
        {
            m_strScene = strScene;
            Name = Names.Attr(xelTrack, "name", string.Empty);
            m_bEnabled = bool.Parse(Names.Attr(xelTrack, "enabled", "true"));
            foreach (XElement xel in xelTrack.Elements("clip"))
            {
                Clips.Add(new xpSceneDirectorClip(xel));
            }
        }

        public string Name { get; private set; }

        public bool Enabled
        {
            get { return m_bEnabled; }
            set
            {
                m_bEnabled = value;
                Names.Show(m_strScene, Name + " enabled " + value);
            }
        }

        public int ClipCount
        {
            get { return Clips.Count; }
        }

        public bool GetFirstClip(ref xpSceneDirectorClip clip)
        {
            return Names.Get(Clips, 0, out clip);
        }

        public bool GetNextClip(xpSceneDirectorClip clip, ref xpSceneDirectorClip next)
        {
            return Names.Get(Clips, Clips.IndexOf(clip) + 1, out next);
        }
    }

    public class xpSceneDirectorClip
    {
        internal xpSceneDirectorClip(XElement xel)
        {
            Name = Names.Attr(xel, "name", string.Empty);
            ClipType = (SceneDirectorClipType)Enum.Parse(typeof(SceneDirectorClipType), Names.Attr(xel, "type", "Animation"), true);
            Position = int.Parse(Names.Attr(xel, "position", "0"));
            Duration = int.Parse(Names.Attr(xel, "length", "0"));
        }

        public string Name { get; private set; }
        public SceneDirectorClipType ClipType { get; private set; }
        public int Position { get; private set; }
        public int Duration { get; private set; }
    }

    public class xpSequencer
    {
        internal List<xpTakeItemGroup> Groups = new List<xpTakeItemGroup>();

        public int GroupCount
        {
            get { return Groups.Count; }
        }

        public int ItemCount
        {
            get
            {
                int nCount = 0;
                foreach (xpTakeItemGroup grp in Groups)
                {
                    nCount += grp.Items.Count;
                }

                return nCount;
            }
        }

        public bool GetGroup(int nIndex, ref xpTakeItemGroup grp)
        {
            return Names.Get(Groups, nIndex, out grp);
        }

        /// <summary>
        /// Deletes the group or the take item with that ID; a group goes with its items.
        /// </summary>
        public bool DeleteTakeItemByID(int nID)
        {
            int nGroups = Groups.RemoveAll(grp => grp.ID == nID);
            int nItems = 0;
            foreach (xpTakeItemGroup grp in Groups)
            {
                nItems += grp.Items.RemoveAll(item => item.ID == nID);
            }

            return nGroups + nItems > 0;
        }
    }

    public class xpTakeItemGroup
    {
        internal List<xpBaseTakeItem> Items = new List<xpBaseTakeItem>();

        internal xpTakeItemGroup(XElement xelGroup)
        {
            ID = int.Parse(Names.Attr(xelGroup, "id", "0"));
            foreach (XElement xel in xelGroup.Elements("takeitem"))
            {
                Items.Add(new xpBaseTakeItem(int.Parse(Names.Attr(xel, "id", "0"))));
            }
        }

        public int ID { get; private set; }

        public bool GetFirstTakeItem(ref xpBaseTakeItem item)
        {
            return Names.Get(Items, 0, out item);
        }

        public bool GetNextTakeItem(xpBaseTakeItem item, ref xpBaseTakeItem next)
        {
            return Names.Get(Items, Items.IndexOf(item) + 1, out next);
        }
    }

    public class xpBaseTakeItem
    {
        internal xpBaseTakeItem(int nID)
        {
            ID = nID;
        }

        public int ID { get; private set; }
    }
}
