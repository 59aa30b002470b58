/// <summary>
/// Puts a FacebookManager in the scene, which Singleton's Instance property finds by type.
/// </summary>
public class FacebookManager : Singleton<FacebookManager> {
}
