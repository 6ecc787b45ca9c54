/// <summary>
/// Settings that last for the whole run, shared by every screen.
/// </summary>
public class SingletonPlayerPref {

	public static readonly SingletonPlayerPref Instance = new SingletonPlayerPref();

	/// <summary>
	/// Whether a screen fades in; true until a screen turns it off.
	/// </summary>
	public bool ShouldFadeIn = true;
}
