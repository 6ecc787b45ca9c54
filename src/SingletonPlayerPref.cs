/// <summary>
/// Settings that last for the whole run, shared by every screen.
/// </summary>
public class SingletonPlayerPref {

	private static SingletonPlayerPref instance;

	/// <summary>
	/// Whether a screen fades in; true until a screen turns it off.
	/// </summary>
	public bool ShouldFadeIn = true;

	public static SingletonPlayerPref Instance {
		get {
			if (instance == null)
				instance = new SingletonPlayerPref();
			return instance;
		}
	}
}
