using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part for the scripts: builds each level's objects, runs the fixed step and
/// hands in touches, one command a line from standard input, each followed by a short report.
/// </summary>
public class Host {

	/// <summary>
	/// Notifications recorded by Record since the current Run began.
	/// </summary>
	public List<string> Posted = new List<string>();
	/// <summary>
	/// Assigned only when HowToPlay is built, so Report still reads it after the game level
	/// replaces that screen.
	/// </summary>
	public AudioSource ClickSound;
	public GameObject GameLogic;

	/// <summary>
	/// Null until the first LoadLevel, so that call always builds.
	/// </summary>
	private string level;
	/// <summary>
	/// Objects already sent Start, by reference; a clone is a new object and starts again.
	/// </summary>
	private HashSet<GameObject> started = new HashSet<GameObject>();

	public Host() {
		foreach (NotificationType type in Enum.GetValues(typeof(NotificationType)))
			NotificationCenter.defaultCenter.addListener(Record, type);
		// This only records the name; the LoadLevel call below does the building.
		Application.LoadLevel("HowToPlay");
		LoadLevel();
	}

	public static void Main() {
		Host host = new Host();
		string line;
		while ((line = Console.ReadLine()) != null)
			Console.WriteLine(host.Run(line));
	}

	/// <summary>
	/// The pool's bikes, in the order it made them.
	/// </summary>
	public List<GameObject> Bikes {
		// Enumerating a Transform yields its children in the order they were parented; before
		// GameLogic exists the list is empty.
		get { return GameLogic == null ? new List<GameObject>() : GameLogic.transform.Cast<Transform>().Select(t => t.gameObject).ToList(); }
	}

	public string Run(string line) {
		Posted.Clear();
		// A blank line leaves no words, so words[0] throws and the usage text comes back.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Any exception, from parsing or from a script, returns the usage line and skips LoadLevel
		// and Report.
		try {
			switch (words[0]) {
				case "tick":
					// Each step is 0.02 s, so tick 50 covers one second; N of zero or less runs
					// nothing.
					for (int i = int.Parse(words[1]); i > 0; i--)
						Step();
					break;
				case "post":
					NotificationType type = Enum.Parse<NotificationType>(words[1]);
					bool flag;
					// No value gives a plain Notification, true or false a BoolNotification,
					// anything else a float, e.g. "post OnSpeedUp 3" gives FloatNotification 3.
					NotificationCenter.defaultCenter.postNotification(words.Length < 3 ? new Notification(type)
						: bool.TryParse(words[2], out flag) ? new BoolNotification(type, flag)
						: new FloatNotification(type, float.Parse(words[2], CultureInfo.InvariantCulture)));
					break;
				case "click":
					// Find returns null for a missing or inactive object, and the SendMessage
					// below then throws into the usage reply.
					GameObject target = GameObject.Find(words[1]);
					UICamera.currentTouch = new UICamera.MouseOrTouch { current = target };
					target.SendMessage("OnClick");
					// The generic handler hears every click, but not twice when it is the target
					// itself.
					if (UICamera.genericEventHandler != null && UICamera.genericEventHandler != target)
						UICamera.genericEventHandler.SendMessage("OnClick");
					break;
				case "send":
					Bikes[int.Parse(words[1])].SendMessage(words[2]);
					break;
				case "platform":
					Application.platform = Enum.Parse<RuntimePlatform>(words[1]);
					break;
				default:
					throw new FormatException(line);
			}
		} catch (Exception e) {
			return "usage: tick N | post TYPE [true|false|NUMBER] | click NAME | send I METHOD | platform NAME (" + e.Message + ")";
		}
		// A script may have requested another level while handling the command.
		LoadLevel();
		return Report();
	}

	/// <summary>
	/// One fixed step: Start for newly active objects, FixedUpdate, physics, LateUpdate, then
	/// OnBecameInvisible for what is behind the camera.
	/// </summary>
	public void Step() {
		// Start comes first so anything activated since the last step starts before its first
		// FixedUpdate.
		Send("Start");
		Send("FixedUpdate");
		Physics.Simulate(Time.deltaTime);
		Send("LateUpdate");
		// Stands in for leaving the view: an active renderer more than 10 units behind on z
		// messages its own object.
		foreach (Renderer shown in Object.FindObjectsOfType<Renderer>())
			if (shown.transform.position.z < -10)
				shown.gameObject.SendMessage("OnBecameInvisible");
	}

	private void Send(string message) {
		foreach (GameObject active in Object.FindObjectsOfType<GameObject>())
			if (message != "Start" || started.Add(active))
				active.SendMessage(message);
	}

	private void Record(Notification note) {
		Posted.Add(note.type + (note is BoolNotification flag ? " " + flag.varBool : note is FloatNotification number ? " " + number.varFloat : ""));
	}

	/// <summary>
	/// When a script has asked for another level, destroys this one's objects and builds that one.
	/// </summary>
	private void LoadLevel() {
		// An unchanged name means no level was requested; rebuilding would wipe the live scene.
		if (level == Application.loadedLevelName)
			return;
		level = Application.loadedLevelName;
		foreach (GameObject old in Object.FindObjectsOfType<GameObject>())
			if (old.transform.parent == null)
				Object.Destroy(old);
		if (level == "HowToPlay") {
			GameObject screen = new GameObject("HowToPlay");
			ClickSound = screen.AddComponent<AudioSource>();
			screen.AddComponent<HowToPlayEventHandler>().ClickAudio = ClickSound;
		} else {
			BuildGamePlay();
		}
		Send("Start");
	}

	private void BuildGamePlay() {
		GameLogic = new GameObject("GameLogic");
		EnemyPool pool = GameLogic.AddComponent<EnemyPool>();
		for (int i = 0; i < pool.PositionForEnemy.Length; i++) {
			pool.PositionForEnemy[i] = new GameObject("Lane " + i).transform;
			// Lane i sits at x = 2i - 7, 60 units ahead: lane 0 at -7, lane 3 at -1.
			pool.PositionForEnemy[i].position = new Vector3(2 * i - 7, 0, 60);
		}
		for (int i = 0; i < pool.EnemyRidersTextures.Length; i++) {
			pool.EnemyRidersTextures[i] = new Texture2D { name = "rider" + i };
			pool.EnemySuperbikesTextures[i] = new Texture2D { name = "bike" + i };
		}
		// A prefab is not in play, so the bike is made inactive before its scripts are added.
		pool.EnemyPrefab = new GameObject("Enemy");
		pool.EnemyPrefab.SetActive(false);
		pool.EnemyPrefab.AddComponent<EnemyBehaviour>();
		pool.EnemyPrefab.AddComponent<Renderer>();
		Rigidbody body = pool.EnemyPrefab.AddComponent<Rigidbody>();
		body.constraints = RigidbodyConstraints.FreezeRotation;
		body.useGravity = false;
		// Report relies on this order: Rider is part 0, Shadow part 1, wheels from part 2.
		AddPart("Rider", "Rider").AddComponent<Renderer>();
		AddPart("Shadow", "Shadow");
		for (int i = 0; i < 2; i++) {
			GameObject wheel = AddPart("Wheel " + i, "Untagged");
			wheel.AddComponent<Animator>();
			wheel.AddComponent<Renderer>();
		}
		GameObject player = new GameObject("Player") { tag = "Player" };
		// The player stands in lane 3's column at z 0; kinematic, so Simulate never moves it.
		player.transform.position = new Vector3(pool.PositionForEnemy[3].position.x, 0, 0);
		player.AddComponent<Rigidbody>().isKinematic = true;
		new GameObject("PlayAgain").AddComponent<GameOver>();
		new GameObject("ReturnToMenu").AddComponent<GameOver>();

		GameObject AddPart(string name, string tag) {
			GameObject part = new GameObject(name) { tag = tag };
			// The parent setter also lists the part among the prefab's children, which Instantiate
			// copies.
			part.transform.parent = pool.EnemyPrefab.transform;
			return part;
		}
	}

	private string Report() {
		List<string> lines = Posted.Select(note => "posted " + note).ToList();
		int index = 0;
		foreach (GameObject bike in Bikes) {
			EnemyBehaviour drive = bike.GetComponent<EnemyBehaviour>();
			Transform[] parts = bike.transform.Cast<Transform>().ToArray();
			// Invariant culture, at most two decimals, e.g. 12.3456 prints 12.35; an unset texture
			// prints empty.
			lines.Add(FormattableString.Invariant($"bike {index++} active={bike.activeSelf} x={bike.transform.position.x:0.##} z={bike.transform.position.z:0.##} Speed={drive.Speed:0.##} FinalSpeed={drive.FinalSpeed:0.##} touch={drive.TouchedScreen} dead={drive.PlayerIsDead}")
				+ $" textures={parts[0].renderer.material.mainTexture?.name}/{drive.renderer.material.mainTexture?.name} wheelsDead={parts.Skip(2).All(wheel => wheel.GetComponent<Animator>().GetBool("Dead"))}");
		}
		lines.Add($"level {level} ShouldFadeIn={SingletonPlayerPref.Instance.ShouldFadeIn} clickSound={ClickSound.isPlaying}");
		return string.Join("\n", lines);
	}
}
