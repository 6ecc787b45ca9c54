using System.Collections.Generic;

/// <summary>
/// The events the game's scripts post to each other.
/// </summary>
public enum NotificationType {
	OnTouchedScreen,
	OnSpeedUp,
	OnPlayerDestroyed,
	OnPlayerHitFromBack,
	OnSpawnEnemy,
	OnSpawnMultipleEnemies,
	OnPressedPlayAgain,
	OnPressedReturnToMenu,
	OnVideoShown
}

/// <summary>
/// An event with no value; its type may be changed so that one instance is posted as several events.
/// </summary>
public class Notification {

	public NotificationType type;

	public Notification(NotificationType type) {
		this.type = type;
	}
}

public class BoolNotification : Notification {

	public bool varBool;

	public BoolNotification(NotificationType type, bool varBool) : base(type) {
		this.varBool = varBool;
	}
}

public class FloatNotification : Notification {

	public float varFloat;

	public FloatNotification(NotificationType type, float varFloat) : base(type) {
		this.varFloat = varFloat;
	}
}

public delegate void OnNotificationDelegate(Notification note);

/// <summary>
/// Hands each posted notification to the listeners of its type.
/// </summary>
public class NotificationCenter {

	public static readonly NotificationCenter defaultCenter = new NotificationCenter();

	private Dictionary<NotificationType, List<OnNotificationDelegate>> listeners = new Dictionary<NotificationType, List<OnNotificationDelegate>>();

	public void addListener(OnNotificationDelegate listener, NotificationType type) {
		if (!listeners.ContainsKey(type))
			listeners[type] = new List<OnNotificationDelegate>();
		listeners[type].Add(listener);
	}

	/// <summary>
	/// Delegates are equal when they call the same method of the same object, so a new delegate
	/// removes the one that was added.
	/// </summary>
	public void removeListener(OnNotificationDelegate listener, NotificationType type) {
		if (listeners.ContainsKey(type))
			listeners[type].Remove(listener);
	}

	/// <summary>
	/// Posts to the listeners as they were when the post began, so a listener may add or remove
	/// listeners meanwhile.
	/// </summary>
	public void postNotification(Notification note) {
		if (listeners.ContainsKey(note.type))
			foreach (OnNotificationDelegate listener in listeners[note.type].ToArray())
				listener(note);
	}
}
