/*
 * Exercises NotificationCenter on a private instance, so listeners a Host adds to the default
 * center cannot interfere.
 */
using System.Collections.Generic;
using Xunit;

// The engine stand-in and the notification center hold static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NotificationCenterTests {

	private NotificationCenter center = new NotificationCenter();
	private List<string> heard = new List<string>();

	private void Hear(Notification note) {
		heard.Add("heard " + note.type);
	}

	[Fact]
	public void PostReachesOnlyTheListenersOfItsTypeUntilANewDelegateRemovesThem() {
		// Heard once only: the OnSpawnEnemy post has no listener, and a separately built delegate
		// for Hear still removes the first.
		center.addListener(new OnNotificationDelegate(Hear), NotificationType.OnSpeedUp);
		center.postNotification(new Notification(NotificationType.OnSpawnEnemy));
		center.postNotification(new Notification(NotificationType.OnSpeedUp));
		center.removeListener(new OnNotificationDelegate(Hear), NotificationType.OnSpeedUp);
		center.postNotification(new Notification(NotificationType.OnSpeedUp));
		Assert.Equal(new[] { "heard OnSpeedUp" }, heard);
	}
}
