// Stand-in for NGUI's UICamera, which can't be had here: only the touch the scripts read and the
// object that receives every event. The example host fills them in when it hands in a touch.
using UnityEngine;

public class UICamera {

	public class MouseOrTouch {
		public GameObject current;
	}

	public static MouseOrTouch currentTouch;
	public static GameObject genericEventHandler;
}
