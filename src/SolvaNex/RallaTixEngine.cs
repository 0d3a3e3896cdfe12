/*
 * Wraps an XPression engine for the server. RallaTixSequencer empties the engine's sequencer.
 * RallaTixEngine loads and closes projects, hands out scenes cached in a dictionary, builds fade
 * transitions and looks up materials, fonts and audio. RallaTixTrackEvent walks a scene's director
 * tracks to find clips. The engine field is static, so the most recently constructed or assigned
 * engine serves every instance and the static GetFadeTransitionEx. CloseProject disposes every
 * cached scene before closing, and most failures are logged through ErrorLog and returned as null
 * or false.
 */
using System;
using System.Collections.Generic;
using XPression;
using MineRia;
using System.Threading;

namespace SolvaNex
{
  //
  // Used for minimizing Xpression sequencer overhead.
  // Use a separate class instead of embedding functionality inside xpEngine
  // To build a class that 'is-a' xpSequencer, we need more work.
  //
  public class RallaTixSequencer
  {
      /// <summary>
      /// Fetched once from the engine in the constructor; replacing the engine later does not
      /// update it.
      /// </summary>
      private xpSequencer m_xpSequencer;

      public RallaTixSequencer(xpEngine engine)
      {
          m_xpSequencer = engine.Sequencer;
      }
      public xpSequencer Sequencer
      {
          get { return m_xpSequencer; }
      }

      //
      // Xpression Sequencer properties
      // Note: need to return an interger for server use; otherwise use base property
      //
      public int ItemCount
      {
          get { return m_xpSequencer.ItemCount; }
      }
      public int GroupCount
      {
          get { return m_xpSequencer.GroupCount; }
      }


      //
      // Xpression Sequencer functions.
      // Note: need different signature for server use; otherwise reference base class directly
      //
      public void ClearItems()
      {
          // Collects the IDs of every group and of every take item in each group first, then
          // deletes by ID in a second pass, so nothing is removed while GetGroup and
          // GetNextTakeItem are still walking the groups. Each group's ID is queued before its
          // items' IDs.
          xpTakeItemGroup grp = null;
          xpBaseTakeItem item = null;
          xpBaseTakeItem pItemCur = null;
          xpBaseTakeItem pItemNext = null;
          List<int> lstIDList = new List<int>();

          // Fill Id lists
          for (int igCounter = 0; igCounter < m_xpSequencer.GroupCount; igCounter++)
          {
              // A group that GetGroup cannot return is skipped together with its items.
              if (m_xpSequencer.GetGroup(igCounter, ref grp))
              {
                  // Add groupId
                  lstIDList.Add(grp.ID);
                  if (grp.GetFirstTakeItem(ref item))
                  {
                      // Add the first item id
                      lstIDList.Add(item.ID);
                      pItemCur = item;

                      // Add the following items (if any)
                      while (pItemCur != null)
                      {
                          // The walk follows GetNextTakeItem from the current item and ends on the
                          // first false result.
                          if (grp.GetNextTakeItem(pItemCur, ref pItemNext))
                          {
                              lstIDList.Add(pItemNext.ID);
                              pItemCur = pItemNext;
                          }
                          else
                              pItemCur = null;
                      }
                  }
              }
          }
          // Delete them
          for (int counter = 0; counter < lstIDList.Count; counter++)
              m_xpSequencer.DeleteTakeItemByID(lstIDList[counter]);
          lstIDList.Clear();

      }
  }

  //
  // Xpression engine management
  //     Engine reference ownership: application/class using the class must create the engine and garee to release it explicility.
  //                                 All other scene/item references are managed within this class. Thus execution code just needs
  //                                 to check the reference to the engine is valid at time of use.
  //
  public class RallaTixEngine
  {
      /// <summary>
      /// This field is static and shared by every RallaTixEngine instance, so constructing a second
      /// instance replaces the engine that all instances use. GetFadeTransitionEx depends on it
      /// being static.
      /// </summary>
      private static xpEngine m_xpEngine;
      /// <summary>
      /// Assigned only by the parameterless constructor; with the engine-taking constructor,
      /// BLSequencer returns null.
      /// </summary>
      private RallaTixSequencer m_blSequencer;
      /// <summary>
      /// Keys are lower-cased names from GetScene, or "name::Tag[tag]" from GetSceneWithTag, where
      /// the name keeps its case; scenes from GetSceneLocal are never stored here.
      /// </summary>
      private Dictionary<string, RallaTixScene> m_dctScenes;
      /// <summary>
      /// If creating the engine throws, only a warning is logged, and neither the sequencer nor the
      /// scene cache is created.
      /// </summary>
      public RallaTixEngine()
      {
          try
          {
              m_xpEngine = new xpEngine();
              m_blSequencer = new RallaTixSequencer(m_xpEngine);

              m_dctScenes = new Dictionary<string, RallaTixScene>();
          }
          catch (Exception ex)
          {
              ErrorLog.Log(ErrorLogType.Warning, "RallaTixEngine - failed to create an xpEngine instance. Reason: " + ex.Message);
          }
      }
      /// <summary>
      /// Uses an engine the caller already owns. The caller stays responsible for releasing it, and
      /// no RallaTixSequencer is created here.
      /// </summary>
      public RallaTixEngine(xpEngine engine)
      {
          m_xpEngine = engine;
          m_dctScenes = new Dictionary<string, RallaTixScene>();
      }

      public xpEngine Engine 
      { 
          get { return m_xpEngine; } 
          // Setting this replaces the static engine for every instance, but it does not touch the
          // scene cache or BLSequencer.
          set { m_xpEngine = value; }
      }
      public RallaTixSequencer BLSequencer
      {
          get { return m_blSequencer; }
      }
      public xpSequencer Sequencer
      {
          // Reads through the current engine on each access, unlike BLSequencer, which holds the
          // sequencer captured at construction.
          get { return m_xpEngine.Sequencer; }
      }
      public xpProject ActiveProject
      {
          get { return m_xpEngine.ActiveProject; }
      }

      //
      // Project
      //     Release the ref after use in this context. Manual garbage release applies to: scenes, transitions etc.
      //
      public bool AddProject(string strProjectPath)
      {
          return m_xpEngine.AddProject(strProjectPath, true);
      }
      public bool SetActiveProject(xpProject proj)
      {
          return m_xpEngine.SetActiveProject(proj);
      }
      public xpProject GetProject(string strProjectPath)
      {
          // Scans the loaded projects in order and compares each FileName with the path as text,
          // ignoring case. bFound is needed because xpFindProj still holds the last project
          // examined even when none matched.
          bool bFound = false;
          xpProject xpFindProj = null;

          if (m_xpEngine.ProjectCount > 0)
          {
              for (int ct = 0; ct < m_xpEngine.ProjectCount; ct++)
              {
                  if (m_xpEngine.GetProject(ct, out xpFindProj))
                  {
                      if (string.Compare(xpFindProj.FileName, strProjectPath, true) == 0)
                      {
                          bFound = true;
                          break;
                      }
                  }
              }
          }
          // Return ref to project
          if (bFound)
              return xpFindProj;
          else
              return null;
      }
      /// <summary>
      /// Uses the same scan as GetProject but reports only whether a match exists.
      /// </summary>
      public bool IsProjectLoaded(string strProjectPath)
      {
          bool bFound = false;

          if (m_xpEngine.ProjectCount > 0)
          {
              xpProject xpFindProj = null;
              for (int ct = 0; ct < m_xpEngine.ProjectCount; ct++)
              {
                  if (m_xpEngine.GetProject(ct, out xpFindProj))
                  {
                      if (string.Compare(xpFindProj.FileName, strProjectPath, true) == 0)
                      {
                          bFound = true;
                          break;
                      }
                  }
              }
          }
          return bFound;
      }


      public bool LoadProject(string strProjectPath, bool bUseAdd)
      {
          try
          {
              // With bUseAdd, a project is added only if it is not already loaded; an
              // already-loaded project falls through and returns false. Without bUseAdd, the
              // engine's LoadProject is called directly.
              if (bUseAdd)
              {
                  bool bLoaded = IsProjectLoaded(strProjectPath);
                  if (bLoaded == false)
                      return m_xpEngine.AddProject(strProjectPath, true);
              }
              else
                  return m_xpEngine.LoadProject(strProjectPath);
          }
          catch (Exception ex)
          {
              ErrorLog.Log(ErrorLogType.Warning, "RallaTixEngine - failed to load project '" + strProjectPath + "'. Reason: " + ex.Message);
          }
          return false;
      }
      /// <summary>
      /// Frees all cached scenes before closing, so no cached wrapper outlives its project's
      /// scenes. A null or empty path closes the active project and returns true only if one was
      /// open; any other path removes the matching loaded project and returns false when none
      /// matches.
      /// </summary>
      public bool CloseProject(string strProjectPath)
      {
          try
          {
              // Dispose of all cached Scenes before closing
              this.FreeAllScenes();

              if (string.IsNullOrEmpty(strProjectPath))
              {
                  if (m_xpEngine.ActiveProject != null)
                  {
                      // Xpression may crash if we do this too often
                      try
                      {
                          m_xpEngine.CloseProject();
                      }
                      catch (Exception ex)
                      {
                          // A failed close is logged only when a project is still active
                          // afterwards, but false is returned either way.
                          if (m_xpEngine.ActiveProject != null)
                              ErrorLog.Log(ErrorLogType.Warning, "RallaTixEngine - failed to close current project. Reason: " + ex.Message);
                          return false;
                      }
                      return true;
                  }
              }
              else
              {
                  xpProject xpFindProj = GetProject(strProjectPath);
                  if (xpFindProj != null)
                      return m_xpEngine.RemoveProject(xpFindProj);
              }
          }
          catch (Exception ex)
          {
              ErrorLog.Log(ErrorLogType.Warning, "RallaTixEngine - failed to close current project. Reason: " + ex.Message);
          }
          return false;
      }

      //
      // Scenes
      //     Release responsiblity passed to the class.
      //     User can explicitly Free scenes when no longer needed.
      //
      public RallaTixScene GetScene(string strName)
      {
          // These convenience overloads pass "RallaTixEngine" as the action name, which appears
          // only in log messages.
          return GetScene(strName, @"RallaTixEngine");
      }
      public RallaTixScene GetScene(string strName, int nFrameBufferIndex, int nLayerIndex)
      {
          return GetScene(strName, @"RallaTixEngine", nFrameBufferIndex, nLayerIndex);
      }
      public RallaTixScene GetSceneWithTag(string strName, string strTag)
      {
          return GetSceneWithTag(strName, strTag, @"RallaTixEngine");
      }
      public RallaTixScene GetSceneWithTag(string strName, string strTag, int nFrameBufferIndex, int nLayerIndex)
      {
          return GetSceneWithTag(strName, strTag, @"RallaTixEngine", nFrameBufferIndex, nLayerIndex);
      }
      public RallaTixScene GetSceneLocal(string strName)
      {
          return GetSceneLocal(strName, @"RallaTixEngine");
      }
      public RallaTixScene GetSceneLocal(string strName, int nFrameBufferIndex, int nLayerIndex)
      {
          return GetSceneLocal(strName, @"RallaTixEngine", nFrameBufferIndex, nLayerIndex);
      }

      public RallaTixScene GetScene(string strName, string strActionName)
      {
          RallaTixScene blScene = null;
          // Cache and engine lookups both use the lower-cased name, so "Scorebar" and "SCOREBAR"
          // share the key "scorebar".
          string strLowerName = strName.ToLower();

          bool bSceneExists = m_dctScenes.TryGetValue(strLowerName, out blScene);

          // Has the scene been cached?
          if (!bSceneExists)
          {
              xpScene xpScene = null;
              string strError = string.Empty;

              try
              {
                  // A scene must both exist and be retrievable; passing false as the last
                  // argument, unlike the tag and local lookups, asks for more than tagged scenes
                  // only. Any exception becomes the error text.
                  if ((m_xpEngine.SceneExistsByName(strLowerName) == false) || (m_xpEngine.GetSceneByName(strLowerName, ref xpScene, false) == false))
                      strError = "Scene not found";
              }
              catch (Exception ex)
              {
                  strError = ex.Message;  // Capture Xpression error
              }
              if (strError.Length > 0)
              {
                  // Failures are logged as errors and are not cached, so the next call asks the
                  // engine again.
                  blScene = null;
                  ErrorLog.Log(ErrorLogType.Error, strActionName + " - failed to get Scene '" + strName + "'. Reason: " + strError);
              }
              else
              {
                  // Create reference and add to cache
                  blScene = new RallaTixScene(xpScene);
                  m_dctScenes.Add(strLowerName, blScene);
              }
          }
          return blScene;
      }

      /// <summary>
      /// Behaves like GetScene(name, action), except that bQuietIfNotFound suppresses the log for
      /// both a missing scene and an engine exception.
      /// </summary>
      public RallaTixScene GetScene(string strName, string strActionName, bool bQuietIfNotFound)
      {
          RallaTixScene blScene = null;
          string strLowerName = strName.ToLower();

          bool bSceneExists = m_dctScenes.TryGetValue(strLowerName, out blScene);

          // Has the scene been cached?
          if (!bSceneExists)
          {
              xpScene xpScene = null;
              string strError = string.Empty;

              try
              {
                  if ((m_xpEngine.SceneExistsByName(strLowerName) == false) || (m_xpEngine.GetSceneByName(strLowerName, ref xpScene, false) == false))
                      strError = "Scene not found";
              }
              catch (Exception ex)
              {
                  strError = ex.Message;  // Capture Xpression error
              }
              if (strError.Length > 0)
              {
                  blScene = null;
                  if (bQuietIfNotFound != true)
                      ErrorLog.Log(ErrorLogType.Error, strActionName + " - failed to get Scene '" + strName + "'. Reason: " + strError);
              }
              else
              {
                  // Create reference and add to cache
                  blScene = new RallaTixScene(xpScene);
                  m_dctScenes.Add(strLowerName, blScene);
              }
          }
          return blScene;
      }

      //
      // Scene with Framebuffer and Layer
      //
      public RallaTixScene GetScene(string strName, string strActionName, int nFrameBufferIndex, int nLayerIndex)
      {
          // Framebuffer and layer are applied on every call, cache hits included, so the single
          // cached scene keeps whatever values were set last.
          RallaTixScene blScene = GetScene(strName, strActionName);
          if (blScene != null)
          {
              blScene.SetFrameBufferAndLayer(nFrameBufferIndex, nLayerIndex);
          }
          return blScene;
      }

      //
      // Scenes with Tag use the TAG appended to their name in the dictionary.
      // The Get function uses GetSceneByName with 'tagSceneOnly' = true - which is not very fast.
      //
      public RallaTixScene GetSceneWithTag(string strName, string strTag, string strActionName)
      {
          RallaTixScene blScene = null;
          // Example: name "Lower" with tag "Home" gives the key "Lower::Tag[Home]". The name is
          // not lower-cased, so case matters here, unlike GetScene. The tag only separates cache
          // entries: the engine is asked by name alone, and each new tag gets its own wrapper.
          string strKey = strName + "::Tag[" + strTag + "]";

          bool bSceneExists = m_dctScenes.TryGetValue(strKey, out blScene);

          // Has the scene been cached?
          if (!bSceneExists)
          {
              xpScene xpScene = null;
              string strError = string.Empty;

              try
              {
                  if ((m_xpEngine.SceneExistsByName(strName) == false) || (m_xpEngine.GetSceneByName(strName, ref xpScene, true) == false))
                      strError = "Scene not found";
              }
              catch (Exception ex)
              {
                  strError = ex.Message;  // Capture Xpress error
              }
              if (strError.Length > 0)
              {
                  blScene = null;
                  // Unlike the untagged lookup, failures here are logged as warnings.
                  ErrorLog.Log(ErrorLogType.Warning, strActionName + " - failed to get Scene '" + strName + "'. Reason: " + strError);
              }
              else
              {
                  blScene = new RallaTixScene(xpScene);
                  m_dctScenes.Add(strKey, blScene);
              }
          }
          return blScene;
      }

      public RallaTixScene GetSceneWithTag(string strName, string strTag, string strActionName, int nFrameBufferIndex, int nLayerIndex)
      {
          RallaTixScene blScene = GetSceneWithTag(strName, strTag, strActionName);
          if (blScene != null)
          {
              blScene.SetFrameBufferAndLayer(nFrameBufferIndex, nLayerIndex);
          }
          return blScene;
      }

      /// <summary>
      /// Bypasses the cache: each call wraps a fresh scene that FreeScene, FreeAllScenes and
      /// CloseProject never dispose, so the caller holds the only reference.
      /// </summary>
      public RallaTixScene GetSceneLocal(string strName, string strActionName)
      {
          xpScene scene = null;
          string strError = string.Empty;
          try
          {
              if ((m_xpEngine.SceneExistsByName(strName) == false) || (m_xpEngine.GetSceneByName(strName, ref scene, true) == false))
                  strError = "Scene not found";
          }
          catch (Exception ex)
          {
              strError = ex.Message;  // Capture Xpress error
          }
          if (strError.Length > 0)
          {
              ErrorLog.Log(ErrorLogType.Warning, strActionName + " - failed to get Scene '" + strName + "'. Reason: " + strError);
          }
          else
          {
              return new RallaTixScene(scene);
          }
          return null;
      }
      public RallaTixScene GetSceneLocal(string strName, string strActionName, int nFrameBufferIndex, int nLayerIndex)
      {
          RallaTixScene blScene = GetSceneLocal(strName, strActionName);
          if (blScene != null)
          {
              blScene.SetFrameBufferAndLayer(nFrameBufferIndex, nLayerIndex);
          }
          return blScene;
      }
      /// <summary>
      /// Disposes the cached scene, then removes its entry; returns true only when a matching key
      /// was found and removed. Any exception is swallowed and gives false.
      /// </summary>
      public bool FreeScene(string strName)
      {
          try
          {
              // Name is lowercase in cache
              if (m_dctScenes.Count > 0)
              {
                  RallaTixScene blScene = null;
                  if (m_dctScenes.TryGetValue(strName, out blScene))
                  {
                      blScene.Dispose();
                      return m_dctScenes.Remove(strName);
                  }
              }
          }
          catch 
          { }
          return false;
      }

      public bool FreeSceneWithTag(string strName, string strTag)
      {
          try
          {
              if (m_dctScenes.Count > 0)
              {
                  // Builds the same key format as GetSceneWithTag, so the name and tag must match
                  // their original case.
                  string strKey = strName + "::Tag[" + strTag + "]";

                  RallaTixScene blScene = null;
                  if (m_dctScenes.TryGetValue(strKey, out blScene))
                  {
                      blScene.Dispose();
                      return m_dctScenes.Remove(strKey);
                  }
              }
          }
          catch
          { }
          return false;
      }

      public void FreeAllScenes()
      {
          try
          {
              // If any Dispose throws, the loop stops and the cache is not cleared, leaving the
              // remaining scenes neither disposed nor removed.
              if (m_dctScenes.Count > 0)
              {
                  foreach (KeyValuePair<string, RallaTixScene> item in m_dctScenes)
                      item.Value.Dispose();

                  m_dctScenes.Clear();
              }
          }
          catch
          { }
      }

      /// <summary>
      /// Takes each cached scene that is online offline but leaves it in the cache. With
      /// bTransition it uses transition 0 of factory 0 with duration 10; without it, or if that
      /// lookup throws, trans may still be null when passed to SetOffline.
      /// </summary>
      public void ClearAllScenes(bool bTransition)
      {
          // Clear all scenes in cache
          if (m_dctScenes.Count > 0)
          {
              xpTransitionFactory transFactory = null;
              xpTransition trans = null;
              if (bTransition)
              {
                  try
                  {
                      m_xpEngine.GetTransitionFactory(0, out transFactory);
                      transFactory.GetTransition(0, out trans);
                      trans.Duration = 10;
                  }
                  catch { }
              }
              RallaTixScene blSceneItem;
              string strName;
              foreach (KeyValuePair<string, RallaTixScene> item in m_dctScenes)
              {
                  blSceneItem = item.Value;
                  strName = item.Key;
                  // Each scene has its own try, so one failure is logged under its cache key and
                  // the remaining scenes are still processed.
                  try
                  {
                      if (blSceneItem.Scene.IsOnline)
                          blSceneItem.Scene.SetOffline(trans);
                  }
                  catch (Exception ex)
                  {
                      ErrorLog.Log(ErrorLogType.Warning, "ClearAllScenes - unable to clear Scene '" + strName + "'. Reason: " + ex.Message);
                  }
              }
          }
      }

      //
      // Transition / Fade
      //     Caller responsible for release after use
      //
      public static xpTransition GetFadeTransitionEx(int nDuration)
      {
          xpTransition xpTrans = null;
          // Returns null when no engine exists or nDuration is zero or negative, e.g.
          // GetFadeTransitionEx(0) returns null. Otherwise it returns the first transition of the
          // first factory with its Duration set.
          if ((m_xpEngine != null) && (nDuration > 0))
          {
              xpTransitionFactory xpTransFactory = null;
              m_xpEngine.GetTransitionFactory(0, out xpTransFactory);
              if (xpTransFactory != null)
              {
                  xpTransFactory.GetTransition(0, out xpTrans);
                  if (xpTrans != null)
                  {
                      xpTrans.Duration = nDuration;
                  }
              }
          }
          return xpTrans;
      }

      public xpTransition GetFadeTransition(int nDuration)
      {
          // An instance wrapper, so callers holding an engine object need not call the static
          // method.
          return RallaTixEngine.GetFadeTransitionEx(nDuration);
      }

      //
      // Material
      //     Caller responsible for release after use
      //
      public xpMaterial GetMaterial(string strMaterialName)
      {
          xpMaterial xpMat = null;
          // An empty name returns null without calling the engine, and the existence check runs
          // before the fetch.
          if ((strMaterialName.Length > 0) && (m_xpEngine.MaterialExistsByName(strMaterialName)) && (m_xpEngine.GetMaterialByName(strMaterialName, ref xpMat)))
          {
              return xpMat;
          }
          return null;
      }

      //
      // Font
      //     Caller responsible for release after use
      //
      public xpFont GetFont(string strFontName)
      {
          xpFont xpFont = null;
          // Unlike GetMaterial, there is no existence check; the result of GetFontByName alone
          // decides the outcome.
          if ((strFontName.Length > 0) && (m_xpEngine.GetFontByName(strFontName, ref xpFont)))
          {
              return xpFont;
          }
          return null;
      }
      //
      // Animation functions
      //
      public void Lock()
      {
          // Lock and Unlock both swallow engine exceptions, so a caller gets no signal when either
          // one fails.
          try
          {
              m_xpEngine.Lock();
          }
          catch { }
      }
      public void Unlock()
      {
          try
          {
              m_xpEngine.UnLock();
          }
          catch { }
      }
      public bool PlayAudio(string strName)
      {
          xpAudioFile audio = null;
          // Returns true only when the audio file is found and Play does not throw; a name that is
          // not found returns false without logging.
          try
          {
              if (m_xpEngine.GetAudioFileByName(strName, ref audio))
              {
                  audio.Play();
                  return true;
              }
          }
          catch (Exception ex)
          {
              ErrorLog.Log(ErrorLogType.Warning, "PlayAudio - unable to play '" + strName + "'. Reason: " + ex.Message);
          }
          return false;
      }
  }

  //
  // Finalized Xpression Sequencer & Scene Director Utility Classes
  //
  class RallaTixTrackEvent
  {
      /// <summary>
      /// Event clips are classified by case-sensitive name prefix, e.g. a clip named "OnEventIntro"
      /// is On and "LoopEvent2" is Loop.
      /// </summary>
      private const string mc_strEventOn = "OnEvent";
      private const string mc_strEventOff = "OffEvent";
      private const string mc_strEventLoop = "LoopEvent";

      public string Name = string.Empty;
      /// <summary>
      /// Stays at -1 when the default constructor is used or the object passed in is null.
      /// </summary>
      public int Position = -1;
      public TrackEventType Type;
      public object Event;

      public RallaTixTrackEvent()
      {
      }
      public RallaTixTrackEvent(object xprTrackObj)
      {
          if (xprTrackObj != null)
          {
              // The object is cast directly, so anything other than an xpSceneDirectorClip throws
              // InvalidCastException.
              xpSceneDirectorClip clip = (xpSceneDirectorClip)xprTrackObj;

              Name = clip.Name;
              Position = clip.Position;
              Type = RallaTixTrackEvent.GetTrackEventType(xprTrackObj);
              Event = xprTrackObj;
          }
      }

      static public TrackEventType GetTrackEventType(object xprTrackObj)
      {
          if (xprTrackObj != null)
          {
              xpSceneDirectorClip clip = (xpSceneDirectorClip)xprTrackObj;
              // Only event clips are classified; prefixes are tested in the order On, Off, Loop,
              // and anything else is None.
              if (clip.ClipType == SceneDirectorClipType.EventClip)
              {
                  string strClipName = clip.Name;
                  if (strClipName.StartsWith(RallaTixTrackEvent.mc_strEventOn))
                      return TrackEventType.On;
                  else
                      if (strClipName.StartsWith(RallaTixTrackEvent.mc_strEventOff))
                          return TrackEventType.Off;
                      else
                          if (strClipName.StartsWith(RallaTixTrackEvent.mc_strEventLoop))
                              return TrackEventType.Loop;
              }
          }
          return TrackEventType.None;
      }

      static public bool IsTrackEvent(object xprTrackObject)
      {
          TrackEventType eType = GetTrackEventType(xprTrackObject);
          return (eType != TrackEventType.None);
      }
      /// <summary>
      /// Returns the first event of the requested type in list order, or null for a null list or no
      /// match.
      /// </summary>
      static public RallaTixTrackEvent GetTrackEventFromList(TrackEventType type, List<RallaTixTrackEvent> lstEvents)
      {
          if (lstEvents != null)
          {
              foreach (RallaTixTrackEvent trackEvent in lstEvents)
              {
                  if (trackEvent.Type == type)
                      return trackEvent;
              }
          }
          return null;
      }
      static public List<RallaTixTrackEvent> GetTrackEvents(RallaTixScene scene)
      {
          List<RallaTixTrackEvent> lstEvents = new List<RallaTixTrackEvent>();

          // Walks every track that has at least one clip, from first clip to last, collecting
          // recognised event clips in track order and then clip order.
          for (int tCount = 0; tCount < scene.SceneDirector.TrackCount; tCount++)
          {
              xpSceneDirectorTrack track = null;
              if (scene.SceneDirector.GetTrack(tCount, ref track) && track.ClipCount >= 1)
              {
                  xpSceneDirectorClip clip = null;
                  // If GetFirstClip fails, clip is set to null so the loop below is skipped for
                  // this track.
                  if (!track.GetFirstClip(ref clip))
                      clip = null;

                  while (clip != null)
                  {
                      if (IsTrackEvent(clip))
                          lstEvents.Add(new RallaTixTrackEvent(clip));

                      xpSceneDirectorClip prevClip = clip;
                      // Clearing clip before GetNextClip ensures the end of a track leaves null
                      // even if the call does not write the ref argument.
                      clip = null;
                      if (!track.GetNextClip(prevClip, ref clip))
                          clip = null;
                  }
              }
          }
          return lstEvents;
      }

      //
      // Get a list of clips that are on (typically) and enabled
      // Tracks not as valuable, but they do filter the search.
      //
      static public List<xpSceneDirectorClip> GetActiveClipsOnTracks(RallaTixScene scene, string strTrackName, SceneDirectorClipType eType)
      {
          // Only enabled tracks are searched. The track filter is a case-insensitive prefix, so
          // "Score" matches "Scorebar" and "SCORE 2". An empty filter or an unnamed track lets
          // every track through, and only clips of eType are collected.
          List<xpSceneDirectorClip> lstClips = new List<xpSceneDirectorClip>();

          for (int tCount = 0; tCount < scene.SceneDirector.TrackCount; tCount++)
          {
              xpSceneDirectorTrack track = null;
              
              if (scene.SceneDirector.GetTrack(tCount, ref track) && track.Enabled && track.ClipCount >= 1)
              {
                  if (String.IsNullOrEmpty(strTrackName) || (track.Name == null) || track.Name.StartsWith(strTrackName, StringComparison.CurrentCultureIgnoreCase))
                  {
                      xpSceneDirectorClip clip = null;
                      if (!track.GetFirstClip(ref clip))
                          clip = null;

                      while (clip != null)
                      {
                          if (clip.ClipType == eType)
                              lstClips.Add(clip);

                          xpSceneDirectorClip prevClip = clip;
                          clip = null;
                          if (!track.GetNextClip(prevClip, ref clip))
                              clip = null;
                      }
                  }
              }
          }
          return lstClips;
      }

      static public List<xpSceneDirectorClip> GetClips(RallaTixScene scene, SceneDirectorClipType eType)
      {
          // Like GetActiveClipsOnTracks, but with no enabled-track check and no name filter.
          List<xpSceneDirectorClip> lstClips = new List<xpSceneDirectorClip>();

          for (int tCount = 0; tCount < scene.SceneDirector.TrackCount; tCount++)
          {
              xpSceneDirectorTrack track = null;
              if (scene.SceneDirector.GetTrack(tCount, ref track) && track.ClipCount >= 1)
              {
                  xpSceneDirectorClip clip = null;
                  if (!track.GetFirstClip(ref clip))
                      clip = null;

                  while (clip != null)
                  {
                      if (clip.ClipType == eType)
                          lstClips.Add(clip);

                      xpSceneDirectorClip prevClip = clip;
                      clip = null;
                      if (!track.GetNextClip(prevClip, ref clip))
                          clip = null;
                  }
              }
          }
          return lstClips;
      }
      static public xpSceneDirectorClip GetClipFromList(string strName, List<xpSceneDirectorClip> lstClips)
      {
          if (lstClips != null)
          {
              foreach (xpSceneDirectorClip clip in lstClips)
              {
                  // Names are compared ignoring case, and the first match in list order wins.
                  if (string.Compare(clip.Name, strName, true) == 0)
                      return clip;
              }
          }
          return null;
      }
      static public xpSceneDirectorClip GetClip(RallaTixScene scene, SceneDirectorClipType eType, string strName)
      {
          // Returns the first clip of eType whose name matches ignoring case, searching tracks in
          // order, or null when none matches.
          for (int tCount = 0; tCount < scene.SceneDirector.TrackCount; tCount++)
          {
              xpSceneDirectorTrack track = null;
              if (scene.SceneDirector.GetTrack(tCount, ref track) && track.ClipCount >= 1)
              {
                  xpSceneDirectorClip clip = null;
                  if (!track.GetFirstClip(ref clip))
                      clip = null;

                  while (clip != null)
                  {
                      if ((clip.ClipType == eType) && (string.Compare(clip.Name, strName, true) == 0))
                          return clip;

                      xpSceneDirectorClip prevClip = clip;
                      clip = null;
                      if (!track.GetNextClip(prevClip, ref clip))
                          clip = null;
                  }
              }
          }
          return null;
      }
  }

}
