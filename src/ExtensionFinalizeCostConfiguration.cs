/// <summary>
/// Item-and-count finalize cost row linked to an extension by extension_id.
/// </summary>
[System.Serializable]
public class ExtensionFinalizeCostConfiguration : ItemWithCount{

	public int extension_id;

}
