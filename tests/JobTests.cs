/*
 * Checks the game's scripts end to end by feeding commands to a Host and asserting on its bikes,
 * posts and shared settings. Each test gets a fresh class instance, so a new Host destroys the
 * active roots left before it and rebuilds HowToPlay. Tick counts map to time at 0.02 s a step.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each job run through the example host, the way it runs there.
/// </summary>
public class JobTests {

	private Host host = new Host();

	public JobTests() {
		// Static engine state outlives a test, so the desktop platform with no ad available is
		// restored each time.
		Application.platform = RuntimePlatform.WindowsPlayer;
		HZIncentivizedAd.AvailableTag = null;
	}

	private void Run(params string[] commands) {
		foreach (string command in commands)
			Assert.DoesNotContain("usage", host.Run(command));
	}

	private EnemyBehaviour Bike(int index) {
		return host.Bikes[index].GetComponent<EnemyBehaviour>();
	}

	private static int Lane(GameObject bike) {
		// Single throws unless exactly one of the eight lanes shares the bike's x, so calling it
		// asserts the bike is in a lane.
		return Enumerable.Range(0, 8).Single(i => GameObject.Find("Lane " + i).transform.position.x == bike.transform.position.x);
	}

	[Fact]
	public void TouchOnHowToPlayPlaysTheClickAndStartsGamePlay() {
		SingletonPlayerPref.Instance.ShouldFadeIn = true;
		Assert.Equal(GameObject.Find("HowToPlay"), UICamera.genericEventHandler);
		Run("click HowToPlay");
		Assert.True(host.ClickSound.isPlaying);
		Assert.False(SingletonPlayerPref.Instance.ShouldFadeIn);
		Assert.Null(UICamera.genericEventHandler);
		// After the click the gameplay level is built, and its pool is expected to hold five
		// bikes.
		Assert.Equal(5, host.Bikes.Count);
	}

	[Fact]
	public void SpawnPlacesTheFirstFreeBikeInALaneWithOneTexturePairAndDropsASixth() {
		Run("click HowToPlay", "post OnSpeedUp 3", "post OnTouchedScreen true", "post OnSpawnEnemy");
		GameObject bike = host.Bikes[0];
		Transform[] parts = bike.transform.Cast<Transform>().ToArray();
		Assert.Equal(60, bike.transform.position.z);
		Lane(bike);
		// Substring(4) drops "bike", leaving the pair index, e.g. bike2 gives 2, which the rider
		// and first wheel must share.
		string pair = bike.GetComponent<Renderer>().material.mainTexture.name.Substring(4);
		Assert.Equal("rider" + pair, parts[0].renderer.material.mainTexture.name);
		Assert.Equal("bike" + pair, parts[2].renderer.material.mainTexture.name);
		Assert.Equal(13, Bike(0).Speed);
		Assert.True(Bike(0).TouchedScreen);
		// Together with the first, six spawns for five bikes: all five are expected active, with
		// no bike free for the sixth.
		Run("post OnSpawnEnemy", "post OnSpawnEnemy", "post OnSpawnEnemy", "post OnSpawnEnemy", "post OnSpawnEnemy");
		Assert.All(host.Bikes, b => Assert.True(b.activeSelf));
	}

	[Fact]
	public void SpawnTwoPutsTheSecondBikeInTheNextLaneOrWrapsPastLaneSix() {
		Run("click HowToPlay");
		for (int i = 0; i < 100; i++) {
			// Play again frees both bikes, so each round spawns a fresh pair; 100 rounds cover the
			// random lanes.
			Run("post OnPressedPlayAgain", "post OnSpawnMultipleEnemies");
			int first = Lane(host.Bikes[0]), second = Lane(host.Bikes[1]);
			// Lane 7 has no next lane, so the second bike must then land in lane 0 or 1.
			Assert.True(first < 7 ? second == first + 1 : second < 2);
		}
	}

	[Fact]
	public void SpeedUpEasesOverOneSecondOrAppliesAtOnceWhileHeld() {
		// 25 ticks is half a second into easing toward 15, so FinalSpeed is expected between 12
		// and 13.
		Run("click HowToPlay", "post OnSpawnEnemy", "tick 1", "post OnSpeedUp 5", "tick 25");
		Assert.InRange(Bike(0).FinalSpeed, 12, 13);
		// 51 ticks in all pass one second; a bike spawned afterwards starts at 15.
		Run("tick 26", "post OnSpawnEnemy");
		Assert.Equal(15, Bike(0).Speed);
		Assert.Equal(15, Bike(0).FinalSpeed, 2);
		Assert.Equal(15, Bike(1).Speed);
		// While the screen is held, a speed-up is expected to reach Speed at once.
		Run("post OnTouchedScreen true", "post OnSpeedUp 5", "tick 1");
		Assert.Equal(20, Bike(0).Speed);
	}

	[Fact]
	public void HoldingTheScreenEasesTowardTheLimiterAndReleaseFollowsTheBaseSpeed() {
		// 10 ticks is 0.2 s, so FinalSpeed is still strictly short of 25, which it reaches after
		// 60 ticks.
		Run("click HowToPlay", "post OnSpawnEnemy", "tick 1", "post OnTouchedScreen true", "tick 10");
		Assert.InRange(Bike(0).FinalSpeed, 11, 24);
		Run("tick 50", "post OnSpawnEnemy");
		// The precision argument compares to one decimal place.
		Assert.Equal(25, Bike(0).FinalSpeed, 1);
		Assert.True(Bike(1).TouchedScreen);
		Run("post OnTouchedScreen false", "tick 1");
		Assert.Equal(10, Bike(0).FinalSpeed);
	}

	[Fact]
	public void HitFromBehindSlowsThenRecoversIgnoringASecondHit() {
		// 51 ticks is just over a second; the hit is expected to bring FinalSpeed to 5.
		Run("click HowToPlay", "post OnSpawnEnemy", "tick 1", "post OnPlayerHitFromBack", "tick 51");
		Assert.Equal(5, Bike(0).FinalSpeed, 1);
		// A second hit while slowed is expected to be ignored, so another second brings the bike
		// back to 10.
		Run("post OnPlayerHitFromBack", "tick 51");
		Assert.Equal(10, Bike(0).FinalSpeed, 1);
		Run("post OnTouchedScreen true", "tick 5");
		Assert.True(Bike(0).FinalSpeed > 11);
	}

	[Fact]
	public void PlayerDestroyedSlowsTheBikesToAStopAndMarksTheWheelsDead() {
		Run("click HowToPlay", "post OnSpawnEnemy", "tick 1", "post OnPlayerDestroyed", "tick 100");
		EnemyBehaviour bike = Bike(0);
		Assert.InRange(bike.FinalSpeed, 0.1f, 5);
		// Bikes move toward negative z, at a velocity within 0.2 of FinalSpeed.
		Assert.InRange(-bike.rigidbody.velocity.z, bike.FinalSpeed, bike.FinalSpeed + 0.2f);
		Assert.All(host.Bikes[0].GetComponentsInChildren<Animator>(), wheel => Assert.True(wheel.GetBool("Dead")));
	}

	[Fact]
	public void BikeThatPassesThroughThePlayerIsPutBackAhead() {
		Run("click HowToPlay");
		// Every lane is moved straight ahead of the player, so the spawned bike must reach it.
		for (int i = 0; i < 8; i++)
			GameObject.Find("Lane " + i).transform.position = GameObject.Find("Player").transform.position + new Vector3(0, 0, 60);
		Run("post OnSpawnEnemy", "tick 250");
		Assert.True(host.Bikes[0].activeSelf);
		Assert.InRange(host.Bikes[0].transform.position.z, -0.5f, 5);
	}

	[Fact]
	public void BikeOutOfViewReturnsToThePoolAndIsReusedRestored() {
		// After 250 ticks, five seconds, the thrown bike is expected back in the pool, inactive
		// with zero velocity.
		Run("click HowToPlay", "post OnSpawnEnemy", "send 0 Destroyed", "tick 250");
		Rigidbody body = host.Bikes[0].GetComponent<Rigidbody>();
		Assert.False(host.Bikes[0].activeSelf);
		Assert.Equal(Vector3.zero, body.velocity);
		Run("post OnSpawnEnemy");
		Assert.True(host.Bikes[0].activeSelf);
		// Reuse must restore the constraints and gravity that the crash changed.
		Assert.Equal(RigidbodyConstraints.FreezeRotation, body.constraints);
		Assert.False(body.useGravity);
		Run("post OnSpeedUp 5", "send 0 OnBecameInvisible", "post OnSpeedUp 5", "post OnSpawnMultipleEnemies", "tick 60", "post OnPlayerHitFromBack", "tick 51");
		Assert.All(host.Bikes.Take(2), b => Assert.Equal(15, b.GetComponent<EnemyBehaviour>().FinalSpeed, 1));
		Assert.Equal(20, Bike(0).Speed);
	}

	[Fact]
	public void CrashCallsThrowTheBikeUpAndSideways() {
		Run("click HowToPlay", "post OnSpawnEnemy", "send 0 Destroyed");
		Rigidbody body = host.Bikes[0].GetComponent<Rigidbody>();
		Assert.Equal(RigidbodyConstraints.None, body.constraints);
		Assert.True(body.useGravity);
		Assert.Equal(new Vector3(150, 150, 0), body.velocity);
		Run("send 0 ForceSide");
		// ForceSide adds 80 more on x: 150 + 80 = 230.
		Assert.Equal(230, body.velocity.x);
	}

	[Fact]
	public void PlayAgainReturnsEveryBikeAndTheNextSpawnIsAlive() {
		Run("click HowToPlay", "post OnSpawnMultipleEnemies", "post OnPlayerDestroyed", "post OnPressedPlayAgain");
		Assert.All(host.Bikes, b => Assert.False(b.activeSelf));
		Run("post OnSpawnEnemy");
		// A bike spawned after play again must not carry the dead flag over.
		Assert.False(Bike(0).PlayerIsDead);
	}

	[Fact]
	public void PlayAgainButtonRestartsOnTheDesktopAndTurnsToTheVideoOnMobile() {
		Run("click HowToPlay", "post OnSpawnEnemy", "click PlayAgain");
		// On the desktop the button posts only OnPressedPlayAgain, which frees the bike.
		Assert.Equal(new[] { "OnPressedPlayAgain" }, host.Posted);
		Assert.False(host.Bikes[0].activeSelf);
		Run("platform Android", "click PlayAgain");
		Assert.Equal(new[] { "OnVideoShown False" }, host.Posted);
		HZIncentivizedAd.AvailableTag = "continue-free";
		Run("click PlayAgain");
		// With the tag available, the ad is shown instead and nothing is posted.
		Assert.Empty(host.Posted);
		Assert.Equal("continue-free", HZIncentivizedAd.ShownTag);
	}

	[Fact]
	public void ReturnToMenuButtonPostsItsNotification() {
		Run("click HowToPlay", "click ReturnToMenu");
		Assert.Equal(new[] { "OnPressedReturnToMenu" }, host.Posted);
	}
}
