/*
 * Routes clicks on the game-over screen by the touched object's name. On iPhone or Android,
 * play-again shows the continue-free rewarded ad if available, else posts OnVideoShown with false;
 * elsewhere it posts OnPressedPlayAgain. Return-to-menu posts its own notification, reusing one
 * message whose type is set before each post.
 */
using UnityEngine;

public class GameOver : MonoBehaviour {

	private Notification message;
	private BoolNotification videoMessage;

	// Use this for initialization
	void Start () {
		message = new Notification(NotificationType.OnPressedReturnToMenu);
		videoMessage = new BoolNotification(NotificationType.OnVideoShown, false);
	}
	
	void OnClick () {
		if (UICamera.currentTouch != null && UICamera.currentTouch.current != null) {
			string name = UICamera.currentTouch.current.name;
			if (name == "PlayAgain") {
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
					if (HZIncentivizedAd.isAvailable("continue-free")) {
						videoMessage.varBool = true;
						HZIncentivizedAd.show("continue-free");
					} else {
						videoMessage.varBool = false;
						NotificationCenter.defaultCenter.postNotification(videoMessage);
					}
				} else {
					message.type = NotificationType.OnPressedPlayAgain;
					NotificationCenter.defaultCenter.postNotification(message);
				}
			} else if (name == "ReturnToMenu") {
				message.type = NotificationType.OnPressedReturnToMenu;
				NotificationCenter.defaultCenter.postNotification(message);
			}
		}
	}
}
