/// <summary>
/// Base for stored records; StateHolder keys each one by this int id.
/// </summary>
[System.Serializable]
public class BaseIdClass {
	public int id;
}
