/*
 * Drives one pooled enemy bike along negative z by adding a force each physics step, sized by
 * FinalSpeed, and picks that speed from notifications. Touches ease it toward a raised limit,
 * speed-ups add an increment, a hit from behind eases it to a low speed and back, and the player's
 * death slows it while the wheels play their Dead animation. The handlers only set flags and
 * values. FixedUpdate reads them and writes FinalSpeed into enemyDir for the next step. LateUpdate
 * moves the bike to z = 5 when a forward ray meets the player, and leaving the camera deactivates
 * the bike for reuse.
 */
using UnityEngine;

public class EnemyBehaviour : MonoBehaviour {
	
	/// <summary>
	/// Added once per physics step to the hit timers, so those eases last 50 steps whatever the
	/// step length; after death it is scaled by delta time instead.
	/// </summary>
	public const float SMOOTH_STOP = 0.02f;
	public const float TIME_THRESHOLD = 1.0f;
	public const float TIME_TO_STOP = 0.5f;
	
	public float EditableSpeed = 10;
	public float Speed = 10;
	public float SpeedIncrement = 5;
	public float MaxSpeedLimiter = 25;
	
	/// <summary>
	/// Speed used while the screen is touched, eased toward MaxSpeedLimiter; MaxSpeed records the
	/// limit last reached so a raised limit restarts the one-second ease.
	/// </summary>
	public float EditableTouchSpeed;
	public float MaxSpeed;

	public float FinalSpeed;
	
	/// <summary>
	/// Targets of the back-hit and recovery eases; each speed-up adds its increment to both, so
	/// they rise with the pace.
	/// </summary>
	private float backHitSpeed = 5;
	private float sideHitSpeed = 10;

	private RaycastHit hit;
	/// <summary>
	/// LateUpdate keeps this at the last position whose forward ray was clear.
	/// </summary>
	private Vector3 lastEnemyPos;
	private Vector3 enemyDir;
	
	private float timeForStop;
	private float timeForNormalize;
	private float timeForSpeed;
	private float timeForMaxSpeed;
	
	private bool touchedScreen;
	private bool CanIncrementSpeed;
	private bool playerDestroyed;
	private bool playerHitBack;
	private bool returnToNormal;

	private Animator[] wheelAnimator;

	void Start () {
		wheelAnimator = gameObject.GetComponentsInChildren<Animator>();

		// Seeding MaxSpeed from the limit means the first touch restarts nothing unless the limit
		// has been raised.
		MaxSpeed = MaxSpeedLimiter;

		timeForSpeed = 0;
		timeForMaxSpeed = 0;

		// FinalSpeed is zero here unless set in the Inspector, so the first step may add no force.
		enemyDir = new Vector3(0, 0, - FinalSpeed);
		CanIncrementSpeed = false;
		lastEnemyPos = transform.position;
	}

	// Speed-ups are heard in the pool too, so a spawned bike's hit speeds and increment keep up.
	void Awake() {
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
	}

	void OnEnable() {
		// A spawn starts afresh: the speed the pool hands in already holds any pending speed-up.
		CanIncrementSpeed = false;
		timeForSpeed = 0;
		timeForStop = 0;
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnTouchedScreen), NotificationType.OnTouchedScreen);
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlayerDestroyed), NotificationType.OnPlayerDestroyed);
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlayerHitFromBack), NotificationType.OnPlayerHitFromBack);
	}

	void OnDisable() {
		// Pairs with OnEnable, so only active bikes hear touch, death and back-hit events;
		// speed-ups stay heard from Awake to OnDestroy.
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnTouchedScreen), NotificationType.OnTouchedScreen);
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlayerDestroyed), NotificationType.OnPlayerDestroyed);
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlayerHitFromBack), NotificationType.OnPlayerHitFromBack);
	}

	void OnDestroy() {
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
	}
	
	void LateUpdate () {
		Vector3 originPos = transform.position;
		Vector3 enemyFwd = transform.TransformDirection(Vector3.forward);
		// Distance moved since the last clear ray; the ray checks that same span ahead of the bike
		// for the player.
		float distToTargetPos = Vector3.Distance(lastEnemyPos, originPos);
		if (distToTargetPos > 0) {
			if (Physics.Raycast(originPos, enemyFwd, out hit, distToTargetPos)) {
				if (hit.transform.tag == "Player") {
					// Only z changes, to 5; lastEnemyPos is left as it was while the ray keeps
					// hitting.
					transform.position = new Vector3(transform.position.x, transform.position.y, 5f);
				}
			} else {
				lastEnemyPos = originPos;
			}
		}
	}

	void FixedUpdate () {
		if (!playerDestroyed) {
			// enemyDir still holds the speed chosen on the previous step, as it is updated at the
			// end of this method.
			rigidbody.AddForce(enemyDir, ForceMode.Acceleration);
			
			if (!playerHitBack && !returnToNormal) {
				if (touchedScreen) {
					// When the base speed reaches the limit, the limit moves one increment above
					// it, e.g. Speed 25 and increment 5 give 30.
					if (Speed >= MaxSpeedLimiter)
						MaxSpeedLimiter = Speed + SpeedIncrement;
					if (MaxSpeedLimiter > MaxSpeed) {
						MaxSpeed = MaxSpeedLimiter;
						timeForMaxSpeed = 0;
					}
					timeForMaxSpeed += Time.deltaTime;
					
					// For one second FinalSpeed eases toward the limit, with elapsed time as the
					// fraction. After that MaxSpeed takes the reached value, normally below the
					// limit, so the next step sets it back and restarts the timer.
					if (timeForMaxSpeed < TIME_THRESHOLD)
						EditableTouchSpeed = Mathf.Lerp(FinalSpeed, MaxSpeedLimiter, timeForMaxSpeed);
					else
						MaxSpeed = EditableTouchSpeed;
					
				} else {
					// Releasing resets the touch ease, so FinalSpeed falls back to EditableSpeed
					// below.
					timeForMaxSpeed = 0;
					EditableTouchSpeed = 0;
				}
				
				if (CanIncrementSpeed) {
					if (!touchedScreen) {
						timeForSpeed += Time.deltaTime;
						// Eases to the next speed over one second, e.g. Speed 10 and increment 5
						// give 12 at 0.4 s; at one second the rise is committed to Speed.
						if (timeForSpeed < TIME_THRESHOLD)
							EditableSpeed = Mathf.Lerp(Speed, Speed + SpeedIncrement, timeForSpeed);
						else {
							Speed = Speed + SpeedIncrement;
							timeForSpeed = 0;
							CanIncrementSpeed = false;
						}
					} else {
						// While touching, the rise is applied at once, since the touch ease sets
						// FinalSpeed meanwhile.
						EditableSpeed = EditableSpeed + SpeedIncrement;
						Speed = Speed + SpeedIncrement;
						CanIncrementSpeed = false;
					}
				}
				
				if (touchedScreen)
					FinalSpeed = EditableTouchSpeed;
				else
					FinalSpeed = EditableSpeed;
				
			} else if (!returnToNormal) {
				// Back hit: over 50 steps FinalSpeed eases toward backHitSpeed and velocity is set
				// to the previous step's enemyDir; then recovery starts.
				timeForStop += SMOOTH_STOP;
				if (timeForStop < TIME_THRESHOLD) {
					FinalSpeed = Mathf.Lerp(FinalSpeed, backHitSpeed, timeForStop);
					rigidbody.velocity = enemyDir;
				} else {
					playerHitBack = false;
					returnToNormal = true;
					timeForStop = 0;
				}
			} else if (!playerHitBack) {
				// Recovery eases toward sideHitSpeed for another 50 steps, then normal driving
				// resumes from wherever the ease left FinalSpeed.
				timeForNormalize += SMOOTH_STOP;
				if (timeForNormalize < TIME_THRESHOLD) {
					FinalSpeed = Mathf.Lerp(FinalSpeed, sideHitSpeed, timeForNormalize);
				} else {
					timeForNormalize = 0;
					returnToNormal = false;
				}
			}
		} else {
			rigidbody.velocity = enemyDir;
			
			// At a 0.02 s step each step adds 0.0004, so the ease runs 1250 steps before stopping
			// at 0.5; the speed is not forced to zero.
			timeForStop += Time.deltaTime * SMOOTH_STOP;
			if (timeForStop < TIME_TO_STOP)
				FinalSpeed = Mathf.Lerp(FinalSpeed, 0, timeForStop);
			
			foreach (Animator anim in wheelAnimator) {
				anim.SetBool("Dead", true);
			}
		}
		// Negative z is the direction of travel.
		enemyDir.z = - FinalSpeed;
	}
	
	void OnBecameInvisible() {
		// Clears motion before deactivating; the pool treats any inactive bike as free.
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		gameObject.SetActive(false);
	}
	
	void OnTouchedScreen(Notification note) {
		BoolNotification touch = note as BoolNotification;
		touchedScreen = touch.varBool;
	}
	
	void OnSpeedUp(Notification note) {
		FloatNotification speedUp = note as FloatNotification;
		SpeedIncrement = speedUp.varFloat;
		// Cumulative: two speed-ups of 5 take backHitSpeed from 5 to 15.
		backHitSpeed = backHitSpeed + SpeedIncrement;
		sideHitSpeed = sideHitSpeed + SpeedIncrement;
		CanIncrementSpeed = true;
	}
	
	void OnPlayerDestroyed(Notification note) {
		playerDestroyed = true;
		timeForStop = 0;
	}
	
	void OnPlayerHitFromBack(Notification note) {
		// Ignored during recovery or after death, so a hit cannot restart the ease midway.
		if (!playerDestroyed && !returnToNormal)
			playerHitBack = true;
	}
	
	/// <summary>
	/// Lets the pool clear the death flag when it reuses a bike.
	/// </summary>
	public bool PlayerIsDead {
		get {
			return playerDestroyed;
		}
		set {
			playerDestroyed = value;
		}
	}
	
	public bool TouchedScreen {
		get {
			return touchedScreen;
		}
		set {
			touchedScreen = value;
		}
	}
	
	public void Destroyed() {
		transform.Rotate(Vector3.up, 0.0f, Space.Self);
		// Frees the body to tumble under gravity with an impulse up and along +x; the pool
		// restores constraints and turns gravity off before reuse.
		rigidbody.constraints = RigidbodyConstraints.None;
		rigidbody.isKinematic = false;
		rigidbody.useGravity = true;
		rigidbody.AddForce(new Vector3(150, 150, 0), ForceMode.Impulse);
	}
	
	public void ForceSide() {
		rigidbody.AddForce(new Vector3(80, 0, 0), ForceMode.Impulse);
	}
}
