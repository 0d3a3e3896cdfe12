/*
 * Lists the kinds of track event; None, the first, is the enum's default value of zero.
 */
namespace SolvaNex {
	public enum TrackEventType {
		None,
		On,
		Off,
		Loop
	}
}
