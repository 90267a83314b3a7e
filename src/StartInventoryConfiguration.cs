/*
 * Starting inventory row that holds only the inherited item id and count.
 */
using Object = System.Object;

[System.Serializable]
public class StartInventoryConfiguration : ItemWithCount {
}
