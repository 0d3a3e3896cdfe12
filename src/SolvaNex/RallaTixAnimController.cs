using System;
using XPression;
using MineRia;

namespace SolvaNex {
	/// <summary>
	/// Wraps one xpAnimController, as RallaTixScene wraps an xpScene. Positions are in frames.
	/// </summary>
	public class RallaTixAnimController {
		private xpAnimController m_xpAnimController;
		public RallaTixAnimController(xpAnimController xpAnimController) { m_xpAnimController = xpAnimController; }
		public xpAnimController Controller { get { return m_xpAnimController; } }
		public int Position { get { return m_xpAnimController.Position; } set { m_xpAnimController.Position = value; } }
		public int Duration { get { return m_xpAnimController.Length; } }

		/// <summary>
		/// Plays from where the controller stands to its end (forward) or back to frame 0 (reverse).
		/// Returns false, playing nothing, when it already stands there.
		/// </summary>
		public bool Play(bool bForward, bool bWait) {
			try {
				int nEnd = (bForward ? Duration : 0);
				if (Position == nEnd)
					return false;
				return playRange(Position, nEnd, bWait);
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "AnimController[" + m_xpAnimController.Name + "]::Play failed. Reason: " + e.Message);
			}
			return false;
		}
		/// <summary>
		/// Puts the controller at the far end first, then plays the whole way.
		/// </summary>
		public bool PlayForced(bool bForward, bool bWait) {
			return PlayForced(bForward, 0, Duration, bWait);
		}
		/// <summary>
		/// Plays the range from nStart to nEnd, or from nEnd back to nStart when not forward.
		/// </summary>
		public bool PlayForced(bool bForward, int nStart, int nEnd, bool bWait) {
			try {
				if (bForward)
					return playRange(nStart, nEnd, bWait);
				return playRange(nEnd, nStart, bWait);
			} catch (System.Exception e) {
				ErrorLog.Log(ErrorLogType.Error, "AnimController[" + m_xpAnimController.Name + "]::PlayForced failed. Reason: " + e.Message);
			}
			return false;
		}
		private bool playRange(int nStart, int nEnd, bool bWait) {
			if (!m_xpAnimController.PlayRange(nStart, nEnd))
				return false;
			// Waiting polls as RallaTixScene.WaitFor does: one 100 ms sleep per three frames, plus one.
			if (bWait) {
				for (int i = 0, nLimit = ((Math.Abs(nEnd - nStart) / 3) + 1); (m_xpAnimController.Position != nEnd) && (i < nLimit); i++)
					System.Threading.Thread.Sleep(100);
			}
			return true;
		}
	}
}
