/*
 * Wraps one XPression scene so callers can take it on or off air and fill its named objects (tags)
 * with text, fonts, visibility, logo images and videos. Going on or off picks the first animation
 * source it finds (a scene director clip, then an animation controller, then a plain director play
 * or a fade transition), then polls the scene in 100 ms steps. InitActiveObjectsList and
 * InitActiveTrackAnimClips build cached lists of caret-named objects and director clips and
 * tracks. When UseLocalXpObjects is true, tag setters and the On/Off methods read those caches
 * instead of looking up by name. Dispose releases the caches and drops the scene reference.
 */
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System;
using XPression;
using MineRia;

namespace SolvaNex {
	public class RallaTixScene : IDisposable {
		/// <summary>
		/// Pairs a cached scene object with its name at caching time. Tag setters match Name
		/// ignoring case, so several entries may share one name and all of them are updated.
		/// </summary>
		public class XpObjInfo {
			public xpBaseObject XpObj;
			public string       Name = string.Empty;

			public XpObjInfo(string strName, xpBaseObject xpBaseObj) {
				Name  = strName;
				XpObj = xpBaseObj;
			}
		}
		/// <summary>
		/// Aspect class of the last logo applied by SetTagLogo(string, string). None means no image
		/// was measured in that call.
		/// </summary>
		public enum LogoWidthType {
			None = 0,
			Square,
			Wide,
			Narrow
		}
		/// <summary>
		/// Reset to None at the start of every SetTagLogo(string, string) call and set only on the
		/// cached-object, folder-or-file path. When several cached objects share the tag name, each
		/// one overwrites it, so the last object processed decides the value.
		/// </summary>
		private LogoWidthType m_eLastTagLogoWidthType = LogoWidthType.None;
		/// <summary>
		/// Null until InitActiveObjectsList runs. After that it holds every scene object whose name
		/// starts with "^". Any method that reads it while UseLocalXpObjects is true needs that
		/// call to have happened first.
		/// </summary>
		private List<XpObjInfo> XpObjects;
		/// <summary>
		/// Patterns are words separated by single spaces, and "&lt;#&gt;" stands for a run of
		/// digits. IsTagValidOrg and IsTagValidOld read this table, but IsTagValid does not.
		/// </summary>
		private static string[] ValidTagNames = {
			"^CODE TEAM <#>",
			"^CITY TEAM <#>",
			"^TEAM <#>",
			"^NAME TEAM <#>",
			"^LOGO TEAM <#>",
			"^VIDEO TEAM <#>",
			"^SCORE TEAM <#>",
			"^SCORE TEAM <#> A",
			"^SCORE TEAM <#> B",
			"^LOGO SPONSOR",
			"^CLOCK",
			"^MSG",
			"^LOGO STAT TEAM <#>",
			"^STAT TEAM <#>",
			"^PERIOD",
			"^PERIODFULL",
			"^PERIOD DESCRIPTION",
			"^PERIODFULL DESCRIPTION",
			"^SHOW PERIOD <#>",
			"^SHOW PERIOD OT",
			"^SHOW PERIOD OT PLAYOFF",
			"^PPCLOCK",
			"^PPCLOCK TEAM <#>",
			"^PPSTAT TEAM <#>",
			"^SHOW PP TEAM <#>",
			"^SHOW EMPTYNET TEAM <#>",
			"^SHOW STATUS 3ON3",
			"^SHOW STATUS 4ON3",
			"^SHOW STATUS 4ON4",
			"^SHOW STATUS 5ON3",
			"^SHOW STATUS STRENGTH EVEN",
			"^SHOW STATUS STRENGTH UNEVEN",
			"^SHOW PPCLOCK",
			"^SHOW DELAYED PENALTY",
			"^TITLE" ,
			"^SHOW SHOOTOUT 3",
			"^SHOW SHOOTOUT 5",
			"^SOSHOT <#> TEAM <#> YES",
			"^SOSHOT <#> TEAM <#> NO",
			"^SO ROUND",
			"^SO ROUNDNUM",
			"^SHOW MSG TEXT",
			"^SHOW SPONSOR",
			"^SHOW NO SPONSOR",
			"^SHOW MSG STATS <#>"
		};
		/// <summary>
		/// Accepts any name that starts with a caret. InitActiveObjectsList filters on the caret
		/// before calling this, so every name it checks passes and its invalid-tag list stays
		/// empty.
		/// </summary>
		private static bool IsTagValid(string strTag) {
			return strTag.StartsWith("^");
		}
		/// <summary>
		/// Splits the tag on spaces and compares it word by word against each pattern, trying the
		/// patterns in table order and returning on the first match. Word counts must be equal,
		/// with one exception: when the pattern ends in "&lt;#&gt;", the tag may omit that last
		/// number. For example, "^TEAM" matches "^TEAM &lt;#&gt;", and "^SCORE TEAM 2 A" matches
		/// "^SCORE TEAM &lt;#&gt; A".
		/// </summary>
		private static bool IsTagValidOrg(string strTag) {
			string[] aryTag = strTag.Split(' ');
			for (int i = 0; i < ValidTagNames.Length; i++) {
				string[] aryValidTag  = ValidTagNames[i].Split(' ');
				bool     bOkayToSkip  = false;
				if (aryTag.Length != aryValidTag.Length) {
					int nLastNdx = aryValidTag.Length - 1;
					if ((aryValidTag[nLastNdx] != "<#>") || (aryTag.Length != nLastNdx))
						continue;
					bOkayToSkip = true;
				}
				bool bValid = true;
				// The loop stops at the first word that fails, and the next pattern is then tried.
				for (int j = 0; j < aryValidTag.Length && bValid != false; j++) {
					// Every character of the word must satisfy char.IsNumber. An empty word, as
					// produced by a double space, passes because it has no characters to fail.
					if (aryValidTag[j] == "<#>") {
						// When the trailing number was omitted, this index is one past the end of
						// the tag's words, so the loop must stop here rather than read it.
						if (bOkayToSkip && (j == (aryValidTag.Length - 1)))
							break;
						for (int k = 0; k < aryTag[j].Length; k++) {
							if (char.IsNumber(aryTag[j][k]) == false) {
								bValid = false;
								break;
							}
						}
					} else if (aryValidTag[j] == "<#>+") {							// Number followed by + ('1+')
						for (int k = 0; k < (aryTag[j].Length - 1); k++) {
							if (char.IsNumber(aryTag[j][k]) == false) {
								bValid = false;
								break;
							}
						}
					} else if ((aryValidTag[j] == "<#>x<#>") || (aryValidTag[j] == "<#>X<#>") || (aryValidTag[j] == "<#>_<#>")) {
						if (char.IsNumber(aryTag[j][0]) == false) {
							bValid = false;
							break;
						}
						int nDelmNdx = -1;
						for (int k = 1; k < aryTag[j].Length; k++) {
							if (char.IsNumber(aryTag[j][k]) == false) {
								nDelmNdx = k;
								break;
							}
						}
						if (nDelmNdx < 0) {
							bValid = false;
							break;
						}
						char cDelm = aryTag[j][nDelmNdx];
						if ((cDelm != 'x') && (cDelm != 'X') && (cDelm != '_')) {
							bValid = false;
							break;
						}
						// Steps past the delimiter. If that reaches the end of the word, there is
						// no second number and the word fails.
						nDelmNdx++;
						if (aryTag[j].Length <= nDelmNdx) {
							bValid = false;
							break;
						}
						for (int k = nDelmNdx; k < aryTag[j].Length; k++) {
							if (char.IsNumber(aryTag[j][k]) == false) {
								bValid = false;
								break;
							}
						}
					} else if (string.Compare(aryValidTag[j], aryTag[j], true) != 0) {
						bValid = false;
					}
				}
				if (bValid)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Splits the tag at digit runs instead of spaces, then applies the same pattern comparison
		/// as IsTagValidOrg to the pieces.
		/// </summary>
		private static bool IsTagValidOld(string strTag) {
			Regex	 rxNum   = new Regex(@"\d+");
			Match	 rxMatch = rxNum.Match(strTag);
			List<string> lstSplit = new List<string>();
			if (rxMatch.Success) {
				int nNdx;
				// Walks the Groups of the first match only. The pattern has no capture groups, so
				// the count is 1 and the list ends up with at most the text before the first digit
				// run plus that run. For example, "^TEAM 12" yields "^TEAM " and "12", and
				// anything after the digits is not kept.
				for (int i = 0; i < rxMatch.Groups.Count; i++) {
					if (i > 0) {
						nNdx = (rxMatch.Groups[i - 1].Index + rxMatch.Groups[i - 1].Length);
						lstSplit.Add(strTag.Substring(nNdx, (rxMatch.Groups[i].Index - nNdx)));
					} else {
						nNdx = rxMatch.Groups[i].Index;
						if (nNdx > 0)
							lstSplit.Add(strTag.Substring(0, nNdx));
					}
					lstSplit.Add(rxMatch.Groups[i].Value);
				}
			} else {
				// A tag with no digits is compared as a single piece.
				lstSplit.Add(strTag);
			}
			for (int i = 0; i < ValidTagNames.Length; i++) {
				string[] aryValidTag = ValidTagNames[i].Split(' ');
				bool     bOkayToSkip = false;
				// Same optional trailing number rule as IsTagValidOrg, counting split pieces
				// instead of space-separated words.
				if (lstSplit.Count != aryValidTag.Length) {
					int nLastNdx = aryValidTag.Length - 1;
					if ((aryValidTag[nLastNdx] != "<#>") || (lstSplit.Count != nLastNdx))
						continue;
					bOkayToSkip = true;
				}
				bool bValid = true;
				for (int j = 0; j < aryValidTag.Length && bValid != false; j++) {
					if (aryValidTag[j] == "<#>") {
						if (bOkayToSkip && (j == (aryValidTag.Length - 1)))
							break;
						for (int k = 0; k < lstSplit[j].Length; k++) {
							if (char.IsNumber(lstSplit[j][k]) == false) {
								bValid = false;
								break;
							}
						}
					} else if (string.Compare(aryValidTag[j], lstSplit[j], true) != 0) {
						bValid = false;
					}
				}
				if (bValid)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Only stored and returned through LastUpdated; nothing else in the class reads it.
		/// </summary>
		private DateTime m_dtLastUpdated = DateTime.MinValue;
		/// <summary>
		/// Only the scene is stored. Frame buffer and layer default to 0, and all caches stay null
		/// until the Init methods run.
		/// </summary>
		public RallaTixScene(xpScene scene) { m_xpScene = scene; }
		/// <summary>
		/// The finalizer path only marks the instance disposed. The cached lists are released only
		/// through Dispose.
		/// </summary>
		~RallaTixScene() { dispose(false); }
		public xpScene Scene { get { return m_xpScene; } set { m_xpScene = value; } }
		public int FrameBufferIndex { get { return m_nFrameBufferIndex; } set { m_nFrameBufferIndex = value; } }
		public int LayerIndex { get { return m_nLayerIndex; } set { m_nLayerIndex = value; } }
		/// <summary>
		/// Returns null instead of throwing when no scene is attached.
		/// </summary>
		public xpSceneDirector SceneDirector { get { return ((m_xpScene != null) ? m_xpScene.SceneDirector : null); } }

		/// <summary>
		/// Sets the frame buffer and layer used by the next SetOnline call. A scene that is already
		/// online is not moved.
		/// </summary>
		public void SetFrameBufferAndLayer(int nFrameBufferIndex, int nLayerIndex) {
			m_nLayerIndex       = nLayerIndex;
			m_nFrameBufferIndex = nFrameBufferIndex;
		}
		public bool IsOnline {
			get { return m_xpScene.IsOnline; }
		}
		public bool SetOnline() {
			return SetOnline(null);
		}
		/// <summary>
		/// Does nothing and returns true when the scene is already online. Otherwise it puts the
		/// scene online on the stored frame buffer and layer with the given transition, then polls
		/// IsOnline every 100 ms up to 20 times (about 2 seconds). It returns false on timeout or
		/// on an exception, and both cases are logged.
		/// </summary>
		public bool SetOnline(xpTransition xpTrans) {
			try {
				if (!m_xpScene.IsOnline) {
					ErrorLog.Log("Scene[" + m_xpScene.Name + "]::SetOnline - Fb=" + m_nFrameBufferIndex + " Lyr=" + m_nLayerIndex);
					m_xpScene.SetOnline(m_nFrameBufferIndex, m_nLayerIndex, 0, xpTrans);
					for (int i = 0; (m_xpScene.IsOnline == false) && (i < 20); i++)
						System.Threading.Thread.Sleep(100);
					if (m_xpScene.IsOnline == false) {
						ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOnline failed. Reason: <Unknown>");
						return false;
					}
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOnline failed. Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// A negative frame means the director's current position. When both are negative, the
		/// whole director is played and the method returns without waiting. Otherwise the range is
		/// played and polled until Position reaches nEndFrame, at most (end - start) / 3 + 1 times;
		/// a range of 0 to 60 allows 21 polls, about 2.1 seconds. The result of SetOnline() is not
		/// checked here.
		/// </summary>
		public bool SetOnline(int nStartFrame, int nEndFrame) {
			try {
				SetOnline();
				if (nStartFrame < 0) {
					if (nEndFrame < 0) {
						m_xpScene.SceneDirector.Play(false, 50);
						return true;
					} else {
						nStartFrame = (int)m_xpScene.SceneDirector.Position;
					}
				} else if (nEndFrame < 0) {
					nEndFrame = (int)m_xpScene.SceneDirector.Position;
				}
				m_xpScene.SceneDirector.PlayRange(nStartFrame, nEndFrame, false);
				for (int i = 0, nLimit = ((nEndFrame - nStartFrame) / 3) + 1; ((m_xpScene.SceneDirector.Position < nEndFrame) && (i < nLimit)); i++)
					System.Threading.Thread.Sleep(100);
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOnline failed. Reason: " + e.Message);
			}
			return false;
		}

		public bool SetOnlineAnim(bool bAnimate, bool bWait) {
			try {
				if (SetOnline() == false)
					return false;
				xpSceneDirectorClip xpTrackEvent = null;
				RallaTixAnimController	xpAnimController = null;
				if (m_bUseLocalXpObjects && (m_XpAnimClips != null) && m_XpAnimClips.Count > 0) {
					xpTrackEvent = GetTrackAnimClip("@ON");
				} else {
					xpTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@ON");
				}
				if (xpTrackEvent != null) {
					// A clip spans Position to Position + Duration frames. For example, Position
					// 100 with Duration 30 plays frames 100 to 130.
					int nStart = xpTrackEvent.Position;
					int nEnd = nStart + xpTrackEvent.Duration;
					if (bAnimate) {
						m_xpScene.SceneDirector.PlayRange(nStart, nEnd, false);
						if (bWait)
							WaitFor(nStart, nEnd);
					} else {
						m_xpScene.SceneDirector.Position = nEnd; // Last frame of Animation
					}
				} else {
					xpAnimController = GetRallaTixAnimController("^ON");
					if (xpAnimController != null) {
						if (bAnimate) {
							// Plays forward and waits only when bWait is set.
							xpAnimController.Play(true, bWait);
						} else {
							xpAnimController.Controller.Position = xpAnimController.Duration; // Last frame of Animation
						}
						// Turn off the "OFF" animation (if it's on)
						RallaTixAnimController xpOffAnimController = GetRallaTixAnimController("^OFF");;
						if (xpOffAnimController != null)
							xpOffAnimController.Position = 0; // First frame of animation
					} else if (bAnimate) {
						// Neither the "@On" track nor the "^On" animator was found, so just fire the 'Scene Director'
						m_xpScene.SceneDirector.Play(bWait);
					}
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOnlineAnim failed. Reason: " + e.Message);
			}
			return false;
		}

		public bool SetOnlineFade() {
			try {
				xpSceneDirectorClip	xpTrackEvent = null;
				RallaTixAnimController	xpAnimController = null;
				if (m_bUseLocalXpObjects && (m_XpAnimClips != null) && m_XpAnimClips.Count > 0) {
					xpTrackEvent = GetTrackAnimClip("@ON DISSOLVE");
				} else {
					xpTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@ON DISSOLVE");
				}
				if (xpTrackEvent != null) {
					if (SetOnline() == false)
						return false;
					int nStart = xpTrackEvent.Position;
					int nEnd = nStart + xpTrackEvent.Duration;
					m_xpScene.SceneDirector.PlayRange(nStart, nEnd, false);
					WaitFor(nStart, nEnd);
				} else {
					xpAnimController = GetRallaTixAnimController("^ON DISSOLVE");
					if (xpAnimController != null) {
						if (SetOnline() == false)
							return false;
						xpAnimController.Play(true, true);
						// Turn off the "OFF DISSOLVE" animation (if it's on)
						RallaTixAnimController xpOffAnimController = GetRallaTixAnimController("^OFF DISSOLVE");;
						if (xpOffAnimController != null)
							xpOffAnimController.Position = 0; // First frame of animation
					} else {
						xpTransition xpTrans = RallaTixEngine.GetFadeTransitionEx(10);
						if (m_bUseLocalXpObjects && (m_XpAnimClips != null) && m_XpAnimClips.Count > 0) {
							xpTrackEvent = GetTrackAnimClip("@ON");
						} else {
							xpTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@ON");
						}
						// The "@ON" clip is looked up before the scene goes online, and the
						// director position is set only after SetOnline succeeds.
						if (SetOnline(xpTrans) == false)
							return false;
						if (xpTrackEvent != null)
							m_xpScene.SceneDirector.Position = xpTrackEvent.Position + xpTrackEvent.Duration;
					}
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOnlineFade failed. Reason: " + e.Message);
			}
			return false;
		}

		public bool SetOffline() { return SetOffline(null); }
		/// <summary>
		/// With no transition, the method polls IsOnline up to 10 times (about 1 second). With a
		/// transition, it polls Duration / 3 + 1 times; for example, Duration 30 allows 11 polls.
		/// It returns true at once when the scene is already offline.
		/// </summary>
		public bool SetOffline(xpTransition xpTrans) {
			try {
				if (m_xpScene.IsOnline) {
					ErrorLog.Log("Scene[" + m_xpScene.Name + "]::SetOffline");
					m_xpScene.SetOffline(xpTrans);
					int	i = 0, nLimit = 10;
					if (xpTrans != null)
						nLimit = ((xpTrans.Duration / 3) + 1);
					while (m_xpScene.IsOnline && (i < nLimit)) {
						System.Threading.Thread.Sleep(100);
						i++;
					}
					if (m_xpScene.IsOnline) {
						ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOffline failed. Reason: <Unknown>");
						return false;
					}
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOffline failed. Reason: " + e.Message);
			}
			return false;
		}
		public bool SetOfflineAnim(bool bAnimate) {
			try {
				xpSceneDirectorClip	xpTrackEvent = null;
				xpSceneDirectorClip	xpOnTrackEvent = null;
				RallaTixAnimController	xpAnimController = null;
				xpTransition        xpTrans = null;
				if (m_bUseLocalXpObjects && (m_XpAnimClips != null) && m_XpAnimClips.Count > 0) {
					xpTrackEvent = GetTrackAnimClip("@OFF");
					// The "@ON" clip is looked up only when no "@OFF" clip exists, so at most one
					// of the two clips is used.
					if (xpTrackEvent == null)
						xpOnTrackEvent = GetTrackAnimClip("@ON");
				} else {
					xpTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@OFF");
					if (xpTrackEvent == null)
						xpOnTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@ON");
				}
				if ((xpTrackEvent != null) || (xpOnTrackEvent != null)) {
					bool bOffEvent = (xpTrackEvent != null);
					int  nStart = 0, nEnd = 0;
					if (bOffEvent) {
						nStart = xpTrackEvent.Position;
						nEnd   = nStart + xpTrackEvent.Duration;
					} else {
						// Reversing the ON clip swaps its ends. For example, Position 100 with
						// Duration 30 plays from 130 down to 100.
						nEnd   = xpOnTrackEvent.Position;
						nStart = nEnd + xpOnTrackEvent.Duration;
					}
					if (bAnimate) {
						// For a reversed ON clip, a short range from nStart to nStart + 5 is
						// requested first, and then the reverse range.
						if (bOffEvent == false)
							m_xpScene.SceneDirector.PlayRange(nStart, nStart+5, false);
						m_xpScene.SceneDirector.PlayRange(nStart, nEnd, false);
						WaitFor(nStart, nEnd);
					} else {
						// Without animation, the director jumps to nEnd. For a reversed ON clip,
						// that is the clip's first frame.
						m_xpScene.SceneDirector.Position = nEnd;
					}
				} else {
					xpAnimController = GetRallaTixAnimController("^OFF");
					if (xpAnimController != null) {
						if (bAnimate) {
							xpAnimController.PlayForced(true, true);
						} else {
							xpAnimController.Position = xpAnimController.Duration;
						}
					} else {
						// No "OFF" animation, so play the "ON" animation in reverse
						xpAnimController = GetRallaTixAnimController("^ON");
						if (xpAnimController != null) {
							if (bAnimate) {
								xpAnimController.Play(false, true);
							} else {
								xpAnimController.Controller.Position = 0;
							}
						} else {
							// If there is no ^ON animation, check the scene position
							int startPos = (int)m_xpScene.SceneDirector.Position;
							if (startPos > 0) {
								if (bAnimate) {
									m_xpScene.SceneDirector.PlayRange(startPos, 0, false);
									WaitFor(startPos, 0);
								} else {
									// Force Scene Director to the 'Off' state
									m_xpScene.SceneDirector.Position = 0.0;
								}
							} else {
								// Scene Director at 'Off' state already, so default to 'Fade' version
								xpTrans = RallaTixEngine.GetFadeTransitionEx(10);
							}
						}
					}
				}
				// The transition is non-null only in the case where no animation exists and the
				// director was already at frame 0.
				return SetOffline(xpTrans);
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOfflineAnim failed. Reason: " + e.Message);
			}
			return false;
		}
		public bool SetOfflineFade() {
			try {
				xpSceneDirectorClip	xpTrackEvent = null;
				xpSceneDirectorClip	xpOnTrackEvent = null;
				RallaTixAnimController	xpAnimController = null;
				xpTransition        xpTrans = null;
				if (m_bUseLocalXpObjects && (m_XpAnimClips != null) && m_XpAnimClips.Count > 0) {
					xpTrackEvent = GetTrackAnimClip("@OFF DISSOLVE");
					if (xpTrackEvent == null)
						xpOnTrackEvent = GetTrackAnimClip("@ON DISSOLVE");
				} else {
					xpTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@OFF DISSOLVE");
					if (xpTrackEvent == null)
						xpOnTrackEvent = RallaTixTrackEvent.GetClip(this, SceneDirectorClipType.Animation, "@ON DISSOLVE");
				}
				if ((xpTrackEvent != null) || (xpOnTrackEvent != null)) {
					bool bOffEvent = (xpTrackEvent != null);
					int  nStart = 0, nEnd = 0;
					if (bOffEvent) {
						nStart = xpTrackEvent.Position;
						nEnd   = nStart + xpTrackEvent.Duration;
					} else {
						nEnd   = xpOnTrackEvent.Position;
						nStart = nEnd + xpOnTrackEvent.Duration;
					}
					if (bOffEvent == false)
						m_xpScene.SceneDirector.PlayRange(nStart, nStart+5, false);
					m_xpScene.SceneDirector.PlayRange(nStart, nEnd, false);
					WaitFor(nStart, nEnd);
					// Stops the director once the wait ends, whether the end frame was reached or
					// the poll limit ran out.
					m_xpScene.SceneDirector.Stop();
				} else {
					xpAnimController = GetRallaTixAnimController("^OFF DISSOLVE");
					if (xpAnimController != null) {
						xpAnimController.PlayForced(true, true);
					} else {
						// No "OFF DISSOLVE" animation, so play the "ON DISSOLVE" animation in reverse
						xpAnimController = GetRallaTixAnimController("^ON DISSOLVE");
						if (xpAnimController != null) {
							xpAnimController.Play(false, true);
						} else {
							// No dissolve animation found, so default to 'Fade' version
							xpTrans = RallaTixEngine.GetFadeTransitionEx(10);
						}
					}
				}
				return SetOffline(xpTrans);
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOfflineFade failed. Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Plays the given range before taking the scene offline without a transition. The range
		/// ends default to the current position when negative. The wait loop uses the raw
		/// arguments, so with a negative nEndFrame the Position test fails at once and there is no
		/// wait. The offline step then polls up to 10 times. A scene that is already offline
		/// returns true without playing anything.
		/// </summary>
		public bool SetOffline(int nStartFrame, int nEndFrame) {
			try {
				if (m_xpScene.IsOnline) {
					int nStart = ((nStartFrame < 0) ? (int)m_xpScene.SceneDirector.Position : nStartFrame);
					int nEnd   = ((nEndFrame < 0) ? (int)m_xpScene.SceneDirector.Position : nEndFrame);
					m_xpScene.SceneDirector.PlayRange(nStart, nEnd, false);
					int	i = 0;
					for (int nLimit = ((nEndFrame - nStartFrame) / 3) + 1; ((m_xpScene.SceneDirector.Position < nEndFrame) && (i < nLimit)); i++)
						System.Threading.Thread.Sleep(100);

					ErrorLog.Log("Scene[" + m_xpScene.Name + "]::SetOffline");
					m_xpScene.SetOffline(null);
					for (i = 0; m_xpScene.IsOnline && (i < 10); i++)
						System.Threading.Thread.Sleep(100);
					if (m_xpScene.IsOnline) {
						ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOffline failed. Reason: <Unknown>");
						return false;
					}
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::SetOffline failed. Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Starts a fade of scene alpha to 0 over nDuration. When bWait is set, it polls Alpha
		/// every 100 ms up to nDuration / 3 + 1 times; for example, 30 allows 11 polls. It returns
		/// true even if the fade was still running when the limit ran out.
		/// </summary>
		public bool FadeOff(int nDuration, bool bWait) {
			try {
				m_xpScene.FadeTo(0.0, nDuration, 0, false);
				if (bWait) {
					for (int i = 0, nLimit = ((nDuration / 3) + 1); ((m_xpScene.Alpha > 0.0) && (i < nLimit)); i++)
						System.Threading.Thread.Sleep(100);
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::FadeOff failed. Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Mirror of FadeOff, fading alpha to 100 and waiting while Alpha is below 100.
		/// </summary>
		public bool FadeOn(int nDuration, bool bWait) {
			try {
				m_xpScene.FadeTo(100.0, nDuration, 0, false);
				if (bWait) {
					for (int i = 0, nLimit = ((nDuration / 3) + 1); ((m_xpScene.Alpha < 100.0) && (i < nLimit)); i++)
						System.Threading.Thread.Sleep(100);
				}
				return true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Scene[" + m_xpScene.Name + "]::FadeOn failed. Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Brings the scene online if needed. The director is stopped only when the scene was
		/// already online. For a backward range (start greater than end), the forward range end to
		/// start is requested before start to end. A forward range first sets Position to the
		/// start. When waiting, the director is stopped and snapped to nEndFrame afterwards, so it
		/// rests on the last frame even if the wait timed out.
		/// </summary>
		public void Play(int nStartFrame, int nEndFrame, bool bWait) {
			try {
				bool bIsOnline = m_xpScene.IsOnline;
				if (m_xpScene.IsOnline == false)
					SetOnline();
				if (m_xpScene.IsOnline) {
					if (bIsOnline)
						m_xpScene.SceneDirector.Stop();
					if (nStartFrame > nEndFrame) {
						m_xpScene.SceneDirector.PlayRange(nEndFrame, nStartFrame, false);
						m_xpScene.SceneDirector.PlayRange(nStartFrame, nEndFrame, false);
					} else {
						m_xpScene.SceneDirector.Position = nStartFrame;
						m_xpScene.SceneDirector.PlayRange(nStartFrame, nEndFrame, false);
					}
					if (bWait) {
						WaitFor(nStartFrame, nEndFrame);
						m_xpScene.SceneDirector.Stop();
						m_xpScene.SceneDirector.Position = nEndFrame;
					}
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Play scene '" + m_xpScene.Name + "' failed. Reason: " + e.Message);
			}
		}

		/// <summary>
		/// Walks the direct children of objBase through GetFirstChild and GetNextSibling and hides
		/// each one except objChildVisible. A non-empty prefix limits hiding to children whose
		/// names start with it, compared case-sensitively. The walk ends when the sibling chain
		/// returns to the first child or GetNextSibling fails. objChildVisible is then made
		/// visible.
		/// </summary>
		public void HideAllChildrenExcept(xpBaseObject objBase, xpBaseObject objChildVisible, string strChildPrefix) {
			try {
				xpBaseObject xpFirstChild;
				if (objBase.GetFirstChild(out xpFirstChild)) {
					xpBaseObject xpChild  = xpFirstChild;
					xpBaseObject xpSibling = null;
					do {
						if (xpChild != objChildVisible) {
							if (strChildPrefix.Length > 0) {
								if (xpChild.Name.StartsWith(strChildPrefix))
									xpChild.Visible = false;
							} else {
								xpChild.Visible = false;
							}
						}
						if (xpChild.GetNextSibling(out xpSibling)) {
							xpChild = xpSibling;
							if (xpChild == xpFirstChild)		// Same as first child, we've reached the end of the children
								xpChild = null;					// Force exit of loop
						} else {
							xpChild = null;						// Unexpected error, force exit of loop
						}
					} while (xpChild != null);
				}
				if (objChildVisible != null)
					objChildVisible.Visible = true;
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Unable to hide all tag children. Reason: " + e.Message);
			}
		}
		/// <summary>
		/// Searches only the direct children of objBase and returns the first one whose name
		/// matches ignoring case. It returns null when there is no match or an error occurred,
		/// which is logged.
		/// </summary>
		public xpBaseObject GetXpChildByName(xpBaseObject objBase, string strName) {
			try {
				xpBaseObject xpFirstChild;
				if (objBase.GetFirstChild(out xpFirstChild)) {
					xpBaseObject xpChild = xpFirstChild;
					xpBaseObject xpSibling = null;
					do {
						if (string.Compare(xpChild.Name, strName, true) == 0)
							return xpChild;
						if (xpChild.GetNextSibling(out xpSibling)) {
							xpChild = xpSibling;
							if (xpChild == xpFirstChild)			// Same as first child, we've reached the end of the children
								xpChild = null;						// Force exit of loop
						} else {
							xpChild = null;							// Unexpected error, force exit of loop
						}
					} while (xpChild != null);
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Unable to find child named '" + strName + "'. Reason: " + e.Message);
			}
			return null;
		}
		/// <summary>
		/// A name with '|' after the first character is treated as a path: the first segment is
		/// looked up in the scene, and each later segment among the previous object's children. The
		/// loop handles any number of segments. For example, "Board|Home|Logo" finds scene object
		/// "Board", its child "Home", then that child's child "Logo". A leading '|' makes the whole
		/// string be looked up as one scene name.
		/// </summary>
		public xpBaseObject TagObject(string strTagName) {
			xpBaseObject xpBase = null;
			// If there is a '|', the name could possibly be 3 objects deep (Parent|Child|Grandchild)
			int nFld = strTagName.IndexOf('|');
			if (nFld > 0) {
				string[] aryTags = strTagName.Split('|');
				// First check the scene for the root object
				if (m_xpScene.ObjectExistsByName(aryTags[0]))
					m_xpScene.GetObjectByName(aryTags[0], out xpBase);
				if (xpBase == null)
					return null;
				// Next, search each subsequent child for the specified child's name
				for (int i = 1; i < aryTags.Length; i++) {
					xpBaseObject xpChild = null;
					xpBase.GetFirstChild(out xpChild);
					xpBaseObject xpFirstChild = xpChild;
					// Children are matched ignoring case, and a null sibling, or the chain coming
					// back to the first child, ends the search. Any missing path segment makes the
					// whole result null.
					while (xpChild != null && (string.Compare(xpChild.Name, aryTags[i], true) != 0)) {
						xpChild.GetNextSibling(out xpChild);
						if (xpChild == xpFirstChild)
							xpChild = null;
					}
					if (xpChild == null) {
						xpBase = null;
						break;
					} else {
						xpBase = xpChild;
					}
				}
			} else if (m_xpScene.ObjectExistsByName(strTagName)) {
				m_xpScene.GetObjectByName(strTagName, out xpBase);
			}
			return xpBase;
		}
		/// <summary>
		/// Returns null both when the tag is missing and when it is not a text object.
		/// </summary>
		public xpTextObject TagTextObject(string strTagName) {
			return (TagObject(strTagName) as xpTextObject);
		}
		/// <summary>
		/// In local mode, a caret name sets the text on every cached object with that name
		/// (ignoring case). Non-text matches are skipped. It returns true if at least one write
		/// succeeded. Other names, or local mode off, go through a single TagObject lookup.
		/// </summary>
		public bool SetTagText(string strTagName, string strText) {
			bool bRtn = false;
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpTextObject xpTextTag = XpObjects[nNdx].XpObj as xpTextObject;
						if (xpTextTag != null) {
							try {
								xpTextTag.Text = strText;
								bRtn = true;
							} catch (System.Exception e) {
								ErrorLog.Log(ErrorLogType.Error, "Scene[" + Scene.Name + "]::SetTagText '" + strTagName + "' failed. Reason: " + e.Message);
							}
						}
					}
				}
			} else {
				xpTextObject xpTextTag = TagTextObject(strTagName);
				if (xpTextTag != null) {
					try {
						xpTextTag.Text = strText;
						bRtn = true;
					} catch (System.Exception e) {
						ErrorLog.Log(ErrorLogType.Error, "Scene[" + Scene.Name + "]::SetTagText '" + strTagName + "' failed. Reason: " + e.Message);
					}
				}
			}
			return bRtn;
		}
		/// <summary>
		/// Always looks up by name through TagObject, even in local mode. It returns an empty
		/// string when the tag is missing or not text.
		/// </summary>
		public string GetTagText(string strTagName) {
			xpTextObject xpTextTag = TagTextObject(strTagName);
			if (xpTextTag != null)
				return xpTextTag.Text;
			return string.Empty;
		}
		/// <summary>
		/// The current text is saved, cleared, the font applied, and the text written back, so the
		/// same text ends up in the new font. A null font returns false before any lookup. The name
		/// resolution is the same as in SetTagText.
		/// </summary>
		public bool SetTagTextFont(string strTagName, xpFont objFont) {
			if (objFont == null)
				return false;
			bool bRtn = false;
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpTextObject xpTextTag = XpObjects[nNdx].XpObj as xpTextObject;
						if (xpTextTag != null) {
							string	strText = xpTextTag.Text;
							xpTextTag.Text = string.Empty;
							xpTextTag.CurrentFont = objFont;
							xpTextTag.Text = strText;
							bRtn = true;
						}
					}
				}
			} else {
				xpTextObject xpTextTag = TagTextObject(strTagName);
				if (xpTextTag != null) {
					string	strText = xpTextTag.Text;
					xpTextTag.Text = string.Empty;
					xpTextTag.CurrentFont = objFont;
					xpTextTag.Text = strText;
					bRtn = true;
				}
			}
			return bRtn;
		}

		/// <summary>
		/// Same clear, set font, write order as SetTagTextFont, but it writes the new strText
		/// instead of restoring the old text.
		/// </summary>
		public bool SetTagTextWithFont(string strTagName, xpFont objFont, string strText) {
			if (objFont == null)
				return false;
			bool bRtn = false;
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpTextObject xpTextTag = XpObjects[nNdx].XpObj as xpTextObject;
						if (xpTextTag != null) {
							xpTextTag.Text = string.Empty;
							xpTextTag.CurrentFont = objFont;
							xpTextTag.Text = strText;
							bRtn = true;
						}
					}
				}
			} else {
				xpTextObject xpTextTag = TagTextObject(strTagName);
				if (xpTextTag != null) {
					xpTextTag.Text = string.Empty;
					xpTextTag.CurrentFont = objFont;
					xpTextTag.Text = strText;
					bRtn = true;
				}
			}
			return bRtn;
		}
		public bool AppendTagTextWithFont(string strTagName, xpFont objFont, string strText) {
			if (objFont == null)
				return false;
			bool bRtn = false;
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpTextObject xpTextTag = XpObjects[nNdx].XpObj as xpTextObject;
						if (xpTextTag != null) {
							xpTextTag.CurrentFont = objFont;
							xpTextTag.AppendToLine(0, strText);
							bRtn = true;
						}
					}
				}
			} else {
				xpTextObject xpTextTag = TagTextObject(strTagName);
				if (xpTextTag != null) {
					xpTextTag.CurrentFont = objFont;
					xpTextTag.AppendToLine(0, strText);
					bRtn = true;
				}
			}
			return bRtn;
		}
		/// <summary>
		/// Local mode with a caret name sets visibility on every cached object with that name.
		/// Otherwise one object is found by name or path through TagObject.
		/// </summary>
		public void SetTagVisible(string strTagName, bool bVisible) {
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				// OPTIMIZATION - More Than 1 Object per Tag Name
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0)
						XpObjects[nNdx].XpObj.Visible = bVisible;
				}
			} else {
				xpBaseObject xpBase = TagObject(strTagName);
				if (xpBase != null)
					xpBase.Visible = bVisible;
			}
		}
		/// <summary>
		/// Null objects are ignored.
		/// </summary>
		public void SetTagVisible(xpBaseObject objBase, bool bVisible) {
			if (objBase != null)
				objBase.Visible = bVisible;
		}
		/// <summary>
		/// Returns null when no controller has the name. When one exists but cannot be fetched, the
		/// failure is logged and null is returned.
		/// </summary>
		public xpAnimController GetAnimController(string strAnimName) {
			xpAnimController xpAnimController = null;
			try {
				if (m_xpScene.AnimControllerExistsByName(strAnimName)) {
					if (m_xpScene.GetAnimControllerByName(strAnimName, ref xpAnimController) == false) {
						ErrorLog.Log(ErrorLogType.Error, "Unable to get animController '" + strAnimName + "'. Reason: Controller not found");
						xpAnimController = null;
					}
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Unable to get animController '" + strAnimName + "'. Reason: " + e.Message);
			}
			return xpAnimController;
		}
		/// <summary>
		/// Scans controllers by index and returns the first whose name matches ignoring case and
		/// whose PlayDirection equals the requested one. This lets a scene hold a forward and a
		/// reverse controller under the same name.
		/// </summary>
		public xpAnimController GetAnimControllerWithDir(string strAnimName, bool bFwd) {
			try {
				if (m_xpScene.AnimControllerExistsByName(strAnimName)) {
					for (int i = 0; i < m_xpScene.AnimControllerCount; i++) {
						xpAnimController xpAnim = null;
						if (m_xpScene.GetAnimController(i, ref xpAnim)) {
							if (string.Compare(xpAnim.Name, strAnimName, true) == 0) {
								if (bFwd) {
									if (xpAnim.PlayDirection != PlayDirection.Forward)
										continue;
								} else {
									if (xpAnim.PlayDirection != PlayDirection.Reverse)
										continue;
								}
								return xpAnim;
							}
						}
					}
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "Unable to get animController '" + strAnimName + "'. Reason: " + e.Message);
			}
			return null;
		}
		/// <summary>
		/// Each call wraps the controller in a new RallaTixAnimController, so callers do not share
		/// wrapper state.
		/// </summary>
		public RallaTixAnimController GetRallaTixAnimController(string strAnimName) {
			xpAnimController xpAnim = GetAnimController(strAnimName);
			if (xpAnim != null)
				return new RallaTixAnimController(xpAnim);
			return null;
		}
		public RallaTixAnimController GetRallaTixAnimControllerWithDir(string strAnimName, bool bFwd) {
			xpAnimController xpAnim = GetAnimControllerWithDir(strAnimName, bFwd);
			if (xpAnim != null)
				return new RallaTixAnimController(xpAnim);
			return null;
		}
		public LogoWidthType LastTagLogoWidthType { get { return m_eLastTagLogoWidthType; } }
		/// <summary>
		/// In local mode, strLogoPath may be a file or a folder. A file is used as is; for a
		/// folder, the first top-level file named strTeamCode with any extension is used, and which
		/// of several matches is taken follows GetFiles order. The shader is found by trying
		/// "Texture", "Texture 2D" and "Texture2D" in that order. A shader already pointing at the
		/// file (compared ignoring case) counts as success without touching the material.
		/// </summary>
		public bool SetTagTeamLogo(string strTagName, string strLogoPath, string strTeamCode) {
			if (string.IsNullOrEmpty(strTagName) || string.IsNullOrEmpty(strLogoPath))
				return false;
			bool bRtn = false;
string strError = "Scene[" + Scene.Name + "]::SetTagLogo '" + strTagName + "' failed. Reason: ";
			// Every cached object with the tag name is processed. A failure on one is logged and
			// the loop moves on, and the result is true if any object succeeded.
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				DirectoryInfo xpLogoDir  = new DirectoryInfo(strLogoPath);
				FileInfo      xpLogoFile = new FileInfo(strLogoPath);
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpBaseObject xpBase = XpObjects[nNdx].XpObj;
						xpMaterial   xpMat = null;
						if (!xpBase.GetMaterial(0, out xpMat)) {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
							continue;
						}
						// strFullName is never filled in this method, so a folder with no match
						// logs the plain "File not found" message.
						string       strLogoFilename   = string.Empty;
						string       strFullName       = string.Empty;
						if (xpLogoFile.Exists) {
							strLogoFilename = strLogoPath;
						} else if (xpLogoDir.Exists) {
							FileInfo[] xpFiles = xpLogoDir.GetFiles(strTeamCode + ".*", SearchOption.TopDirectoryOnly);
							if (xpFiles.Length > 0) {
								strLogoFilename = xpFiles[0].FullName;
							}
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - Logo folder '" + strLogoPath + "' not found");
						}
						if (!string.IsNullOrEmpty(strLogoFilename)) {
							try {
								xpBaseShader xpShdr = null;
								string		 strTextureShdr = "Texture";
								if (!xpMat.ShaderExistsByName(strTextureShdr))
								{
									strTextureShdr = "Texture 2D";
									if (!xpMat.ShaderExistsByName(strTextureShdr))
									{
										strTextureShdr = "Texture2D";
										if (!xpMat.ShaderExistsByName(strTextureShdr))
											strTextureShdr = string.Empty;
									}
								}
								if (strTextureShdr.Length > 0) {
									if (xpMat.GetShaderByName(strTextureShdr, ref xpShdr)) {
										if (string.Compare(xpShdr.FileName, strLogoFilename, true) != 0) {
											if (xpShdr.SetFileName(strLogoFilename)) {
												// The material is written back to slot 0 so the new
												// shader file takes effect on the object.
												xpBase.SetMaterial(0, xpMat);
												bRtn = true;
											} else {
												ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
											}
										} else {
											bRtn = true;
										}
									} else {
										ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
									}
								} else {
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader - Unable to find shader 'Texture2D' nor 'Texture'");
								}
							} catch (System.Exception e) {
								ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
							}
						} else {
							if (xpLogoDir.Exists) {
								if (string.IsNullOrEmpty(strFullName))
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
								else
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - No matches for file '"+strFullName+".*' was found");
							}
						}
					}
				}
			} else {
				// Outside local mode, strLogoPath must be an existing file. Folders are not
				// searched and strTeamCode is not used.
				xpBaseObject xpBase = TagObject(strTagName);
				if (xpBase == null)
					return false;
				if (File.Exists(strLogoPath) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
					return false;
				}
				xpMaterial xpMat = null;
				if (xpBase.GetMaterial(0, out xpMat) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
					return false;
				}
				try {
					xpBaseShader xpShdr = null;
					string		 strTextureShdr = "Texture";
					if (!xpMat.ShaderExistsByName(strTextureShdr))
					{
						strTextureShdr = "Texture 2D";
						if (!xpMat.ShaderExistsByName(strTextureShdr))
						{
							strTextureShdr = "Texture2D";
							if (!xpMat.ShaderExistsByName(strTextureShdr))
								strTextureShdr = string.Empty;
						}
					}
					if (strTextureShdr.Length > 0) {
						if (xpMat.GetShaderByName(strTextureShdr, ref xpShdr)) {
							if (string.Compare(xpShdr.FileName, strLogoPath, true) != 0) {
								if (xpShdr.SetFileName(strLogoPath)) {
									xpBase.SetMaterial(0, xpMat);
									bRtn = true;
								} else {
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
								}
							} else {
								bRtn = true;
							}
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
						}
					} else {
						ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader - Unable to find shader 'Texture2D' nor 'Texture'");
					}
				} catch (System.Exception e) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
				}
			}
			return bRtn;
		}
		/// <summary>
		/// Like SetTagTeamLogo, except that the folder search name comes from the material name
		/// instead of a team code. It must start with '^', and the text up to a second '^' (or the
		/// whole rest) is used; "^ANA^Logo" searches for "ANA.*". Shaders are tried in the opposite
		/// order: "Texture2D", "Texture 2D", then "Texture". The image's aspect ratio is also
		/// recorded in LastTagLogoWidthType.
		/// </summary>
		public bool SetTagLogo(string strTagName, string strLogoPath) {
			m_eLastTagLogoWidthType = LogoWidthType.None;
			if (strTagName.Length < 1 || strLogoPath.Length < 1)
				return false;
			bool bRtn = false;
string strError = "Scene[" + Scene.Name + "]::SetTagLogo '" + strTagName + "' failed. Reason: ";
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				DirectoryInfo xpLogoDir  = new DirectoryInfo(strLogoPath);
				FileInfo      xpLogoFile = new FileInfo(strLogoPath);
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpBaseObject xpBase = XpObjects[nNdx].XpObj;
						xpMaterial   xpMat = null;
						if (!xpBase.GetMaterial(0, out xpMat)) {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
							continue;
						}
						string       strLogoFilename   = string.Empty;
						string       strFullName       = string.Empty;
						if (xpLogoFile.Exists) {
							strLogoFilename = strLogoPath;
						} else if (xpLogoDir.Exists) {
							strFullName = xpMat.Name;						// Material name will be "^TEAM-ANA"

							int nOpeningBracketNdx = strFullName.IndexOf('^');
							// A material name without a leading caret yields an empty search name.
							// No folder search is made, and "File not found" is logged.
							if (nOpeningBracketNdx == 0) {
								int nClosingBracketNdx = strFullName.IndexOf('^', 1);
								if (nClosingBracketNdx > nOpeningBracketNdx)
									strFullName = strFullName.Substring(1, (nClosingBracketNdx - 1));
								else
									strFullName = strFullName.Substring(1);
							} else {
								strFullName = string.Empty;
							}
							if (string.IsNullOrEmpty(strFullName) == false) {
								FileInfo[] xpFiles = xpLogoDir.GetFiles(strFullName + ".*", SearchOption.TopDirectoryOnly);
								if (xpFiles.Length > 0) {
									strLogoFilename = xpFiles[0].FullName;
								}
							}
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - Logo folder '" + strLogoPath + "' not found");
						}
						if (!string.IsNullOrEmpty(strLogoFilename)) {
							try {
								xpBaseShader xpShdr = null;
								string		 strTextureShdr = "Texture2D";
								if (!xpMat.ShaderExistsByName(strTextureShdr))
								{
									strTextureShdr = "Texture 2D";
									if (!xpMat.ShaderExistsByName(strTextureShdr))
									{
										strTextureShdr = "Texture";
										if (!xpMat.ShaderExistsByName(strTextureShdr))
											strTextureShdr = string.Empty;
									}
								}
								if (strTextureShdr.Length > 0) {
									if (xpMat.GetShaderByName(strTextureShdr, ref xpShdr)) {
		// Width divided by height classifies the logo: above 1.25 is Wide, below 0.75 is Narrow,
		// otherwise Square. A 200x100 image gives 2.0 (Wide), 100x100 gives 1.0 (Square), and
		// 60x100 gives 0.6 (Narrow). Any failure to load the image records Wide. This runs before
		// the filename comparison, so it also happens when the shader already points at the file.
		try {
									System.Drawing.Image imgLogo = System.Drawing.Image.FromFile(strLogoFilename);
									double fIconWidthRatio       = Convert.ToDouble(imgLogo.Width) / Convert.ToDouble(imgLogo.Height);
									imgLogo.Dispose();
									if (fIconWidthRatio > 1.25) {
										m_eLastTagLogoWidthType = LogoWidthType.Wide;
									} else {
										if (fIconWidthRatio < 0.75)
											m_eLastTagLogoWidthType = LogoWidthType.Narrow;
										else
											m_eLastTagLogoWidthType = LogoWidthType.Square;
									}
								} catch {
									m_eLastTagLogoWidthType = LogoWidthType.Wide;
								}
											if (string.Compare(xpShdr.FileName, strLogoFilename, true) != 0) {
												if (xpShdr.SetFileName(strLogoFilename)) {
													xpBase.SetMaterial(0, xpMat);
													bRtn = true;
												} else {
													ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
												}
											} else {
												bRtn = true;
											}
										} else {
											ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
									}
								} else {
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader - Unable to find shader 'Texture2D' nor 'Texture'");
								}
							} catch (System.Exception e) {
								ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
							}
						} else {
							if (xpLogoDir.Exists) {
								if (string.IsNullOrEmpty(strFullName))
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
								else
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - No matches for file '"+strFullName+".*' was found");
							}
						}
					}
				}
			} else {
				// Outside local mode, only an existing file and only the "Texture2D" shader are
				// accepted. The filename is set without comparing it to the current one, and the
				// width type stays None.
				xpBaseObject xpBase = TagObject(strTagName);
				if (xpBase == null)
					return false;
				if (File.Exists(strLogoPath) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
					return false;
				}
				xpMaterial xpMat = null;
				if (xpBase.GetMaterial(0, out xpMat) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
					return false;
				}
				try {
					xpBaseShader xpShdr = null;
					if (xpMat.GetShaderByName("Texture2D", ref xpShdr)) {
						if (xpShdr.SetFileName(strLogoPath)) {
							xpBase.SetMaterial(0, xpMat);
							bRtn = true;
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
						}
					} else {
						ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
					}
				} catch (System.Exception e) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
				}
			}
			return bRtn;
		}
		/// <summary>
		/// Video counterpart of SetTagTeamLogo using the "Video" shader only. In local mode, the
		/// folder search runs only when strTeamCode is non-empty. Otherwise strVideoPath must be an
		/// existing file and the team code is ignored.
		/// </summary>
		public bool SetTagTeamVideo(string strTagName, string strVideoPath, string strTeamCode) {
			if (string.IsNullOrEmpty(strTagName) || string.IsNullOrEmpty(strVideoPath))
				return false;
			bool bRtn = false;
string strError = "Scene[" + Scene.Name + "]::SetTagVideo '" + strTagName + "' failed. Reason: ";
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				DirectoryInfo xpVideoDir  = new DirectoryInfo(strVideoPath);
				FileInfo      xpVideoFile = new FileInfo(strVideoPath);
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpBaseObject xpBase = XpObjects[nNdx].XpObj;
						xpMaterial   xpMat = null;
						if (!xpBase.GetMaterial(0, out xpMat)) {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
							continue;
						}
						string       strVideoFilename   = string.Empty;
						if (xpVideoFile.Exists) {
							strVideoFilename = strVideoPath;
						} else if (xpVideoDir.Exists) {
							if (!string.IsNullOrEmpty(strTeamCode)) {
								FileInfo[] xpFiles = xpVideoDir.GetFiles(strTeamCode + ".*", SearchOption.TopDirectoryOnly);
								if (xpFiles.Length > 0) {
									strVideoFilename = xpFiles[0].FullName;
								}
							}
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - Video folder '" + strVideoPath + "' not found");
						}
						if (!string.IsNullOrEmpty(strVideoFilename)) {
							try {
								xpBaseShader xpShdr = null;
								if (xpMat.GetShaderByName("Video", ref xpShdr)) {
									if (string.Compare(xpShdr.FileName, strVideoFilename, true) != 0)
									{
										if (xpShdr.SetFileName(strVideoFilename))
										{
											xpBase.SetMaterial(0, xpMat);
											bRtn = true;
										}
										else
										{
											ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
										}
									}
									else
									{
										bRtn = true;
									}
								} else {
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
								}
							} catch (System.Exception e) {
								ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
							}
						} else {
							if (xpVideoDir.Exists) {
								ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
							}
						}
					}
				}
			} else {
				xpBaseObject xpBase = TagObject(strTagName);
				if (xpBase == null)
					return false;
				if (File.Exists(strVideoPath) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
					return false;
				}
				xpMaterial xpMat = null;
				if (xpBase.GetMaterial(0, out xpMat) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
					return false;
				}
				try {
					xpBaseShader xpShdr = null;
					if (xpMat.GetShaderByName("Video", ref xpShdr)) {
						if (xpShdr.SetFileName(strVideoPath)) {
							xpBase.SetMaterial(0, xpMat);
							bRtn = true;
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
						}
					} else {
						ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
					}
				} catch (System.Exception e) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
				}
			}
			return bRtn;
		}
		/// <summary>
		/// Video counterpart of SetTagLogo (by name), using the "Video" shader. It differs in how
		/// the material name is cut: the caret may appear anywhere, as the comment below describes.
		/// No aspect ratio is measured.
		/// </summary>
		public bool SetTagVideo(string strTagName, string strVideoPath) {
			if (strTagName.Length < 1 || strVideoPath.Length < 1)
				return false;
			bool bRtn = false;
string strError = "Scene[" + Scene.Name + "]::SetTagVideo '" + strTagName + "' failed. Reason: ";
			if (m_bUseLocalXpObjects && strTagName.StartsWith("^")) {
				DirectoryInfo xpVideoDir  = new DirectoryInfo(strVideoPath);
				FileInfo      xpVideoFile = new FileInfo(strVideoPath);
				for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++) {
					if (string.Compare(XpObjects[nNdx].Name, strTagName, true) == 0) {
						xpBaseObject xpBase = XpObjects[nNdx].XpObj;
						xpMaterial   xpMat = null;
						if (!xpBase.GetMaterial(0, out xpMat)) {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
							continue;
						}
						string       strVideoFilename   = string.Empty;
						string       strFullName       = string.Empty;
						if (xpVideoFile.Exists) {
							strVideoFilename = strVideoPath;
						} else if (xpVideoDir.Exists) {
							strFullName = xpMat.Name;						// Material name will be "^TEAM-ANA"

							// The search name is cut from the material name around its carets.
							// With two carets, the text between them is used; with a single caret
							// not at the start, the text before it; with only a leading caret, the
							// text after it. A name with no caret is used whole.
							int nNdx1 = strFullName.IndexOf('^');
							// For example, "^HOME^Clip" gives "HOME", "AWAY^" gives "AWAY",
							// "^AWAY" gives "AWAY", and "X^Y^Z" gives "Y".
							if (nNdx1 >= 0) {
								int nNdx2 = strFullName.IndexOf('^', nNdx1 + 1);
								if (nNdx2 > nNdx1)
									strFullName = strFullName.Substring(nNdx1 + 1, (nNdx2 - nNdx1 - 1));
								else if (nNdx1 > 0)
									strFullName = strFullName.Substring(0, nNdx1);
								else
									strFullName = strFullName.Substring(nNdx1 + 1);
							}
							if (string.IsNullOrEmpty(strFullName) == false) {
								FileInfo[] xpFiles = xpVideoDir.GetFiles(strFullName + ".*", SearchOption.TopDirectoryOnly);
								if (xpFiles.Length > 0) {
									strVideoFilename = xpFiles[0].FullName;
								}
							}
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - Video folder '" + strVideoPath + "' not found");
						}
						if (!string.IsNullOrEmpty(strVideoFilename)) {
							try {
								xpBaseShader xpShdr = null;
								if (xpMat.GetShaderByName("Video", ref xpShdr)) {
									if (string.Compare(xpShdr.FileName, strVideoFilename, true) != 0) {
										if (xpShdr.SetFileName(strVideoFilename)) {
											xpBase.SetMaterial(0, xpMat);
											bRtn = true;
										} else {
											ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
										}
									} else {
										bRtn = true;
									}
								} else {
									ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
								}
							} catch (System.Exception e) {
								ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
							}
						} else {
							if (xpVideoDir.Exists) {
								ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
							}
						}
					}
				}
			} else {
				xpBaseObject xpBase = TagObject(strTagName);
				if (xpBase == null)
					return false;
				if (File.Exists(strVideoPath) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - File not found");
					return false;
				}
				xpMaterial xpMat = null;
				if (xpBase.GetMaterial(0, out xpMat) == false) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the material");
					return false;
				}
				try {
					xpBaseShader xpShdr = null;
					if (xpMat.GetShaderByName("Video", ref xpShdr)) {
						if (xpShdr.SetFileName(strVideoPath)) {
							xpBase.SetMaterial(0, xpMat);
							bRtn = true;
						} else {
							ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename");
						}
					} else {
						ErrorLog.Log(ErrorLogType.Error, strError + "Unable to get the shader");
					}
				} catch (System.Exception e) {
					ErrorLog.Log(ErrorLogType.Error, strError + "Unable to set the shader filename - " + e.Message);
				}
			}
			return bRtn;
		}
		/// <summary>
		/// Works on a given object instead of a name. The path must be an existing file and only
		/// the "Texture2D" shader is used. It returns true only when the filename was set and the
		/// material written back. LastTagLogoWidthType is left unchanged.
		/// </summary>
		public bool SetTagLogo(xpBaseObject objLogo, string strLogoPath) {
			if (strLogoPath.Length < 1)
				return false;
			if (objLogo == null) {
				ErrorLog.Log(ErrorLogType.Error, "SetTagLogo - Logo object is null");
				return false;
			}
			string strTagName = objLogo.Name;
			if (File.Exists(strLogoPath) == false) {
				ErrorLog.Log(ErrorLogType.Error, "SetTagLogo - Unable to set the shader filename for '" + strTagName + "' to '" + strLogoPath + "'. File not found");
				return false;
			}
			xpMaterial xpMat = null;
			if (objLogo.GetMaterial(0, out xpMat) == false) {
				ErrorLog.Log(ErrorLogType.Error, "SetTagLogo - Unable to get the material for '" + strTagName + "'");
				return false;
			}
			try {
				xpBaseShader xpShdr = null;
				if (xpMat.GetShaderByName("Texture2D", ref xpShdr)) {
					if (xpShdr.SetFileName(strLogoPath)) {
						objLogo.SetMaterial(0, xpMat);
						return true;
					} else {
						ErrorLog.Log(ErrorLogType.Error, "SetTagLogo - Unable to set the shader filename for '" + strTagName + "' to '" + strLogoPath + "'");
					}
				} else {
					ErrorLog.Log(ErrorLogType.Error, "SetTagLogo - Unable to get the shader for '" + strTagName + "'");
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "SetTagLogo - Unable to set the shader filename for '" + strTagName + "' - Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Returns the file currently set on the object's "Texture2D" shader, found by name or path
		/// through TagObject. Each failure is logged and returns an empty string.
		/// </summary>
		public string GetTagLogo(string strTagName) {
			xpBaseObject xpBase = TagObject(strTagName);
			if (xpBase == null) {
				ErrorLog.Log(ErrorLogType.Error, "GetTagLogo - Unable to find the object '" + strTagName + "'");
				return string.Empty;
			}
			xpMaterial xpMat = null;
			if (xpBase.GetMaterial(0, out xpMat) == false) {
				ErrorLog.Log(ErrorLogType.Error, "GetTagLogo - Unable to get the material for '" + strTagName + "'");
				return string.Empty;
			}
			try {
				xpBaseShader xpShdr = null;
				if (xpMat.GetShaderByName("Texture2D", ref xpShdr)) {
					return xpShdr.FileName;
				} else {
					ErrorLog.Log(ErrorLogType.Error, "GetTagLogo - Unable to get the shader for '" + strTagName + "'");
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "GetTagLogo - Unable to get the image file for '" + strTagName + "' - Reason: " + e.Message);
			}
			return string.Empty;
		}
		/// <summary>
		/// Replaces material slot 0 outright. It returns false when the tag is missing or
		/// SetMaterial reports failure.
		/// </summary>
		public bool SetTagLogoMat(string strTagName, xpMaterial xpMatObj) {
			xpBaseObject xpBase = TagObject(strTagName);
			return ((xpBase != null) && xpBase.SetMaterial(0, xpMatObj));
		}

		public DateTime LastUpdated { get { return m_dtLastUpdated; } set { m_dtLastUpdated = value; } }
		/// <summary>
		/// Passing null makes the rebuild log any invalid tag names as a warning instead of
		/// returning them.
		/// </summary>
		public int		InitActiveObjectsList() { return InitActiveObjectsList(null); }
		public void		InitActiveTrackAnimClips() {
			if (m_XpAnimClips == null) {
				m_XpAnimClips = new Dictionary<string, List<xpSceneDirectorClip>>();
			} else {
				m_XpAnimClips.Clear();
			}
			if (m_XpTracks == null) {
				m_XpTracks = new Dictionary<string, List<xpSceneDirectorTrack>>();
			} else {
				m_XpTracks.Clear();
			}
			if (m_XpTrackEvents == null) {
				m_XpTrackEvents = new List<xpSceneDirectorClip>();
			} else {
				m_XpTrackEvents.Clear();
			}
			// Check Scene Track (and any other tracks starting with '@')
			string[] aryTracks = new string[] { "@SCENE", "@SCORE", "@BONUS" };
			// Do this here separately to make sure they are in the correct order
			foreach (string strTrack in aryTracks) {
				List<xpSceneDirectorClip> lstClips = RallaTixTrackEvent.GetActiveClipsOnTracks(this, strTrack, SceneDirectorClipType.Animation);
				if (lstClips != null && lstClips.Count > 0) {
					List<xpSceneDirectorClip> lstAnimClips = new List<xpSceneDirectorClip>();
					foreach (xpSceneDirectorClip xpClip in lstClips) {
						if (xpClip.Name.StartsWith("^"))
							lstAnimClips.Add(xpClip);
					}
					// Each fixed name is added once, and the dictionary was just cleared, so Add
					// cannot meet a duplicate key.
					m_XpAnimClips.Add(strTrack.ToLower(), lstAnimClips);
				}
				lstClips = RallaTixTrackEvent.GetActiveClipsOnTracks(this, strTrack, SceneDirectorClipType.ID);
				if (lstClips != null && lstClips.Count > 0) {
					foreach (xpSceneDirectorClip xpClip in lstClips) {
						if (xpClip.Name.StartsWith("^"))
							m_XpTrackEvents.Add(xpClip);
					}
				}
			}
			for (int i = 0; i < m_xpScene.SceneDirector.TrackCount; i++) {
				xpSceneDirectorTrack xpTrack = null;
				if (m_xpScene.SceneDirector.GetTrack(i, ref xpTrack)) {
					List<xpSceneDirectorTrack> lstTracks = null;
					if ((xpTrack.ClipCount > 0) && (xpTrack.Name != null)) {
						if (xpTrack.Name.StartsWith("@")) {
								bool bFixedTrack = false;
								for (int k = 0; k < aryTracks.Length; k++) {
									// This is a prefix test ignoring case, so a track named
									// "@SCORE HOME" counts as fixed and is stored under "@score
									// home". '@' tracks that match no fixed prefix are not cached
									// at all.
									if (xpTrack.Name.StartsWith(aryTracks[k], StringComparison.CurrentCultureIgnoreCase)) {
										bFixedTrack = true;
										break;
									}
								}
								if (bFixedTrack) {
									bool bNewKey = false;
									lstTracks = null;
									string strTrackName = xpTrack.Name.ToLower();
									// Builds a multi-map: tracks whose names match ignoring case
									// end up in one list, so EnableAnimTrack toggles them
									// together.
									if (!m_XpTracks.TryGetValue(strTrackName, out lstTracks)) {
										lstTracks = new List<xpSceneDirectorTrack>();
										bNewKey = true;
									}
									lstTracks.Add(xpTrack);
									if (bNewKey)
										m_XpTracks.Add(strTrackName, lstTracks);
								}
						} else {
							// The lookup is by track name, so a track without "@"-named animation
							// clips still stores an empty list under its key.
							List<xpSceneDirectorClip> lstClips = RallaTixTrackEvent.GetActiveClipsOnTracks(this, xpTrack.Name, SceneDirectorClipType.Animation);
							if (lstClips != null && lstClips.Count > 0) {
								List<xpSceneDirectorClip> lstAnimClips = new List<xpSceneDirectorClip>();
								foreach (xpSceneDirectorClip xpClip in lstClips) {
									if (xpClip.Name.StartsWith("@"))
										lstAnimClips.Add(xpClip);
								}
								// Tracks whose names match ignoring case share one key; the
								// lookup by name above already gathered the clips of them all.
								m_XpAnimClips[xpTrack.Name.ToLower()] = lstAnimClips;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Clears and refills the cached object list with every scene object whose name starts with
		/// "^". A caller-supplied list receives invalid names instead of having them logged. Local
		/// mode is switched on only when at least one object was cached, so a scene without caret
		/// names falls back to name lookups. If an exception stops the scan, the partial list is
		/// kept and its count decides the flag.
		/// </summary>
		public int InitActiveObjectsList(List<string> lstInvalidTags) {
			if (XpObjects == null) {
				XpObjects = new List<XpObjInfo>();
			} else {
				XpObjects.Clear();
			}
			bool bLogInvalidTags = (lstInvalidTags == null);
			if (bLogInvalidTags)
				lstInvalidTags = new List<string>();
			try {
				xpBaseObject xpBase;
				for (int nNdx = 0; nNdx < Scene.ObjectCount; nNdx++) {
					if (Scene.GetObject(nNdx, out xpBase) && xpBase.Name.StartsWith("^")) {
						if (IsTagValid(xpBase.Name))
							XpObjects.Add(new XpObjInfo(xpBase.Name, xpBase));
						else
							lstInvalidTags.Add(xpBase.Name);
					}
				}
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "InitActiveObjectsList failed for Scene '" + Scene.Name + "'. Reason: " + e.Message);
			}
			// Log any invalid tags
			if (bLogInvalidTags && lstInvalidTags.Count > 0) {
				string strMsg = "'" + lstInvalidTags[0] + "'";
				for (int i = 1; i < lstInvalidTags.Count; i++)
					strMsg += ", '" + lstInvalidTags[i] + "'";
				ErrorLog.Log(ErrorLogType.Warning, "Scene '" + Scene.Name + "' has invalid tag(s): " + strMsg);
			}
			m_bUseLocalXpObjects = (XpObjects.Count > 0);
			return XpObjects.Count;
		}

		/// <summary>
		/// Polls every 100 ms while the director has not yet passed nEnd, at most length / 3 + 1
		/// times; 0 to 60 allows 21 polls, about 2.1 seconds. It waits only if the current position
		/// already lies within the range, in either direction, so a director that has not moved
		/// into the range yet returns at once. With equal start and end, it never waits.
		/// </summary>
		public void WaitFor(int nStart, int nEnd) {
			bool bFwd = (nEnd > nStart);
			int  nLen = (bFwd ? nEnd - nStart : nStart - nEnd);
			int  nLimit = ((nLen / 3) + 1);
			int  nScenePos = (int)m_xpScene.SceneDirector.Position;
			if ((bFwd && (nScenePos >= nStart) && (nScenePos <= nEnd)) || ((!bFwd) && (nScenePos >= nEnd) && (nScenePos <= nStart)))
				for (int i = 0; ((bFwd && (m_xpScene.SceneDirector.Position < nEnd)) || ((!bFwd) && (m_xpScene.SceneDirector.Position > nEnd))) && (i < nLimit); i++)
					System.Threading.Thread.Sleep(100);
		}
		/// <summary>
		/// When true, tag setters read XpObjects and the On/Off methods may read the clip cache.
		/// Setting it true therefore needs InitActiveObjectsList to have filled XpObjects first.
		/// </summary>
		public bool					  UseLocalXpObjects { get { return m_bUseLocalXpObjects; } set { m_bUseLocalXpObjects = value; } }
		private bool				  m_bUseLocalXpObjects;
		/// <summary>
		/// Clip lists keyed by lower-cased track name, filled by InitActiveTrackAnimClips and
		/// searched by GetTrackAnimClip.
		/// </summary>
		private Dictionary<string, List<xpSceneDirectorClip>>	m_XpAnimClips;
		/// <summary>
		/// Director tracks grouped by lower-cased name, used only by EnableAnimTrack.
		/// </summary>
		private Dictionary<string, List<xpSceneDirectorTrack>>	m_XpTracks;
		/// <summary>
		/// ID clips named with "^" from the fixed tracks, searched by GetTrackEvent.
		/// </summary>
		private List<xpSceneDirectorClip>	m_XpTrackEvents;
		public void Dispose() {
			dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Runs once, guarded by m_bDisposed. Only the disposing path empties and drops the caches
		/// and the scene reference. The scene itself is neither taken offline nor disposed here.
		/// </summary>
		private void dispose(bool disposing) {
			if (m_bDisposed)
				return;
			if (disposing) {
				if (XpObjects != null) {
					for (int nNdx = 0; nNdx < XpObjects.Count; nNdx++)
						XpObjects[nNdx].XpObj = null;
					XpObjects.Clear();
					XpObjects = null;
				}
				if (m_XpAnimClips != null) {
					foreach (var kvp in m_XpAnimClips) {
						List<xpSceneDirectorClip> lstClips = kvp.Value;
						if (lstClips != null && lstClips.Count > 0) {
							for (int i=0; i < lstClips.Count; i++)
								lstClips[i] = null;
							lstClips.Clear();
						}
					}
					m_XpAnimClips.Clear();
					m_XpAnimClips = null;
				}
				if (m_XpTracks != null) {
					foreach (var kvp in m_XpTracks) {
						List<xpSceneDirectorTrack> lstTracks = kvp.Value;
						if (lstTracks != null && lstTracks.Count > 0) {
							for (int i=0; i < lstTracks.Count; i++)
								lstTracks[i] = null;
							lstTracks.Clear();
						}
					}
					m_XpTracks.Clear();
					m_XpTracks = null;
				}
				if (m_XpTrackEvents != null) {
					for (int nNdx = 0; nNdx < m_XpTrackEvents.Count; nNdx++)
						m_XpTrackEvents[nNdx] = null;
					m_XpTrackEvents.Clear();
					m_XpTrackEvents = null;
				}
				if (m_xpScene != null)
					m_xpScene = null;
			}
			m_bDisposed = true;
		}
		private xpScene m_xpScene;
		private int		m_nLayerIndex = 0;
		private int		m_nFrameBufferIndex = 0;
		private bool	m_bDisposed = false;

		/// <summary>
		/// Indexes the cached object list. It returns null for an out-of-range index or before
		/// InitActiveObjectsList has run.
		/// </summary>
		public  xpBaseObject GetActiveTagObject(int nNdx) {
			if ((XpObjects != null) && (nNdx >= 0) && (nNdx < XpObjects.Count))
				return XpObjects[nNdx].XpObj;
			return null;
		}
		public	void EnableAnimTrack(bool bEnable, object objTracks) {
			if ((m_XpTracks == null) || (m_XpTracks.Count < 1))
				return;
			List<string> lstTracks = new List<string>();
			string strTrack = objTracks as string;
			if (strTrack != null) {
				lstTracks.Add(strTrack);
			} else {
				List<string> lstInputTracks = (objTracks as List<string>);
				if (lstInputTracks != null) {
					lstTracks.AddRange(lstInputTracks);
				} else {
					string[] aryTracks = (objTracks as string[]);
					if (aryTracks != null)
						lstTracks.AddRange(aryTracks);
				}
			}
			if (lstTracks.Count < 1)
				return;
			for (int i = 0; i < lstTracks.Count; i++) {
				strTrack = lstTracks[i].ToLower();
				List<xpSceneDirectorTrack> lstXpTracks = null;
				if (m_XpTracks.TryGetValue(strTrack, out lstXpTracks)) {
					for (int j = 0; j < lstXpTracks.Count; j++)
						lstXpTracks[j].Enabled = bEnable;
				}
			}
		}
		/// <summary>
		/// Returns the first cached track event whose name matches ignoring case. It returns null
		/// before InitActiveTrackAnimClips has run.
		/// </summary>
		public xpSceneDirectorClip GetTrackEvent(string strEventName)
		{
			if (m_XpTrackEvents != null) {
				for (int nNdx = 0; nNdx < this.m_XpTrackEvents.Count; nNdx++)
				{
					if (string.Compare(m_XpTrackEvents[nNdx].Name, strEventName, true) == 0)
					{
						return this.m_XpTrackEvents[nNdx];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Searches every cached clip list and returns the first name match, ignoring case. When
		/// several tracks hold a clip of the same name, which one is returned follows the
		/// dictionary's enumeration order.
		/// </summary>
		public xpSceneDirectorClip GetTrackAnimClip(string strName) {
			if (m_XpAnimClips == null)
				return null;
			strName = strName.ToLower();
			foreach (var kvp in m_XpAnimClips) {
				List<xpSceneDirectorClip> lstClips = kvp.Value;
				if (lstClips != null) {
					for (int i=0; i < lstClips.Count; i++) {
						if (string.Compare(strName, lstClips[i].Name, true) == 0)
							return lstClips[i];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Same search as GetTrackAnimClip, but a match is returned only when the clip also casts
		/// to xpAnimController and its CurrentDirection is Reverse. Other matches are skipped.
		/// </summary>
		public xpSceneDirectorClip GetTrackAnimClipRevDirOnly(string strName) {
			if (m_XpAnimClips == null)
				return null;
			strName = strName.ToLower();
			foreach (var kvp in m_XpAnimClips) {
				List<xpSceneDirectorClip> lstClips = kvp.Value;
				if (lstClips != null) {
					for (int i=0; i < lstClips.Count; i++) {
						if (string.Compare(strName, lstClips[i].Name, true) == 0) {
							xpAnimController xpAnim = (lstClips[i] as xpAnimController);
							if ((xpAnim != null) && (xpAnim.CurrentDirection == PlayDirection.Reverse))
								return lstClips[i];
						}
					}
				}
			}
			return null;
		}
	}
}
