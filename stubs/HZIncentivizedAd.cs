// Stand-in for HeyZap's rewarded video ads, which can't be had here. There is no ad network, so no
// video is available unless a test's own call names its tag in AvailableTag; show only records the
// tag it was asked to show.
public class HZIncentivizedAd {

	public static string AvailableTag;
	public static string ShownTag;

	public static bool isAvailable(string tag) {
		return tag == AvailableTag;
	}

	public static void show(string tag) {
		ShownTag = tag;
	}
}
