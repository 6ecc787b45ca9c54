/*
 * Keeps a fixed set of enemy bikes, created inactive at start, and hands them out on spawn
 * notifications. A spawn takes the first inactive bike, resets its physics, activates it, picks
 * matching rider and bike textures and a spawn point, and passes in the running speed and touch
 * state this class tracks from the same notifications the bikes hear. Bikes return by deactivating
 * themselves; play-again deactivates all. When every bike is active, a spawn request places
 * nothing.
 */
using UnityEngine;

public class EnemyPool : MonoBehaviour {

	public GameObject EnemyPrefab;
	public int PoolSize = 5;
	public Transform[] PositionForEnemy = new Transform[8];
	public float EnemiesActualSpeed = 10f;

	public Texture2D[] EnemyRidersTextures = new Texture2D[4];
	public Texture2D[] EnemySuperbikesTextures = new Texture2D[4];

	private GameObject[] Enemies;

	private bool ActualTouchScreen;

	private RigidbodyConstraints originalConstraints;

	void Start () {
		Enemies = new GameObject[PoolSize];
		Transform parent = GameObject.Find("GameLogic").transform;
		for (int i = 0; i < PoolSize; i++) {
			Enemies[i] = Instantiate(EnemyPrefab,Vector3.zero, Quaternion.identity) as GameObject;
			Enemies[i].transform.parent = parent;
			Enemies[i].SetActive(false);
		}

		// All bikes come from one prefab, so the first one's constraints serve as the value to
		// restore after a crash loosens them.
		originalConstraints = Enemies[0].GetComponent<Rigidbody>().constraints;

		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlaceEnemy), NotificationType.OnSpawnEnemy);
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnTouchedScreen), NotificationType.OnTouchedScreen);
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlaceMultipleEnemies), NotificationType.OnSpawnMultipleEnemies);
		NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPressedPlayAgain), NotificationType.OnPressedPlayAgain);
	}

	void OnDestroy() {
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlaceEnemy), NotificationType.OnSpawnEnemy);
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnTouchedScreen), NotificationType.OnTouchedScreen);
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlaceMultipleEnemies), NotificationType.OnSpawnMultipleEnemies);
		NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPressedPlayAgain), NotificationType.OnPressedPlayAgain);
	}
	
	void OnPlaceEnemy(Notification note) {
		int freeIndex = -1;
		for (int indexEnemies = 0; indexEnemies < Enemies.Length; indexEnemies++) {
			if (!Enemies[indexEnemies].activeInHierarchy) {
				freeIndex = indexEnemies;
				break;
			}
		}
		
		// The same random index picks from both texture arrays, so rider and bike come as a pair.
		if (freeIndex >= 0)
			ConfigureEnemy(freeIndex, Random.Range(0, EnemyRidersTextures.Length), Random.Range(0, PositionForEnemy.Length));
	}
	
	void OnPlaceMultipleEnemies(Notification note) {
		int freeIndex = -1;
		int secondFreeIndex = -1;
		// Stops at the second free bike; with only one free, just one is placed.
		for (int indexEnemies = 0; indexEnemies < Enemies.Length; indexEnemies++) {
			if (!Enemies[indexEnemies].activeInHierarchy) {
				if (freeIndex < 0) 
					freeIndex = indexEnemies;
				else {
					secondFreeIndex = indexEnemies;
					break;
				}
			}
		}
		
		int excludePos = Random.Range(0, PositionForEnemy.Length);
		if (freeIndex >= 0)
			ConfigureEnemy(freeIndex, Random.Range(0, EnemyRidersTextures.Length), excludePos);
		if (secondFreeIndex >= 0) {
			// The second bike goes to the next spawn point, e.g. 3 then 4; from 7 it wraps to 0 or
			// 1 at random.
			if (excludePos > 6)
				excludePos = Random.Range(0, 2);
			else
				excludePos++;
			
			ConfigureEnemy(secondFreeIndex, Random.Range(0, EnemyRidersTextures.Length), excludePos);
		}
	}
	
	void OnSpeedUp(Notification note) {
		FloatNotification speedUp = note as FloatNotification;
		// Running total handed to each new spawn, e.g. 10 plus a speed-up of 5 gives 15.
		EnemiesActualSpeed = EnemiesActualSpeed + speedUp.varFloat;
	}
	
	void OnTouchedScreen(Notification note) {
		BoolNotification touch = note as BoolNotification;
		// Kept so a bike spawned mid-touch starts in the touch state.
		ActualTouchScreen = touch.varBool;
	}
	
	void ConfigureEnemy(int enemyIndex, int enemyTexture, int enemyPosition) {
		Rigidbody enemyRB = Enemies[enemyIndex].GetComponent<Rigidbody>();
		enemyRB.velocity = Vector3.zero;
		enemyRB.angularVelocity = Vector3.zero;
		
		// A bike crashed by Destroyed has gravity on and changed constraints; both are put back
		// before reuse.
		if (originalConstraints != enemyRB.constraints && enemyRB.useGravity) {
			enemyRB.constraints = originalConstraints;
			enemyRB.useGravity = false;
		}
		
		// Activating runs the bike's OnEnable, which clears its timers and subscribes it; the
		// values below are written after that.
		Enemies[enemyIndex].SetActive(true);

		Transform[] enemyTransforms = Enemies[enemyIndex].GetComponentsInChildren<Transform>();
		for (int i = 0; i < enemyTransforms.Length; i++) {
			// Shadow children keep their material; those tagged Rider get the rider texture and
			// every other transform, the root included, the bike texture.
			if (enemyTransforms[i].tag != "Shadow") {
				if (enemyTransforms[i].tag == "Rider")
					enemyTransforms[i].renderer.material.mainTexture = EnemyRidersTextures[enemyTexture];
				else
					enemyTransforms[i].renderer.material.mainTexture = EnemySuperbikesTextures[enemyTexture];
			}
		}
		
		Enemies[enemyIndex].transform.position = PositionForEnemy[enemyPosition].position;
		Enemies[enemyIndex].transform.rotation = Quaternion.identity;
		EnemyBehaviour behaviour = Enemies[enemyIndex].GetComponent<EnemyBehaviour>();
		behaviour.Speed = EnemiesActualSpeed;
		behaviour.EditableSpeed = EnemiesActualSpeed;
		behaviour.TouchedScreen = ActualTouchScreen;
		// A bike reused after the player's death would otherwise stay in its stopping state.
		if (behaviour.PlayerIsDead)
			behaviour.PlayerIsDead = false;
	}
	
	void OnPressedPlayAgain(Notification note) {
		for (int indexEnemies = 0; indexEnemies < Enemies.Length; indexEnemies++) {
			if (Enemies[indexEnemies].activeInHierarchy) {
				Enemies[indexEnemies].SetActive(false);
			}
		}
	}
}
