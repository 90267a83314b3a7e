/*
 * Room with a cost list; when type equals COLLECTION, Region returns sub_type, otherwise 0.
 */
using System.Collections.Generic;

public class RoomConfiguration : BaseIdClass {

	public const int COLLECTION = 1;

	public int type;
	public int sub_type;

	public List<RoomCostConfiguration> cost;

	public bool IsCollection {
		get {
			return type == COLLECTION;
		}
	}

	//В коллекциях кодируется регион.
	public int Region {
		get {
			return IsCollection ? sub_type : 0;
		}
	}

}
