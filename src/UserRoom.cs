/*
 * Serializable room state with a status of closed, opened or empty. New rooms start closed, and
 * configuration looks up the room's definition by the same id on every read.
 */
using System;

[Serializable]
public class UserRoom : BaseIdClass
{
	public const int TYPE_COLLECTION = 1;

	public const int STATUS_CLOSED = 1;
	public const int STATUS_OPENED = 2;
	public const int STATUS_EMPTY = 3;

	public int status;

	public UserRoom(int id)
	{
		this.id = id;
		this.status = STATUS_CLOSED;
	}

	public RoomConfiguration configuration {
		get { return GameConfiguration.GetRoom(id); }
	}

	public bool IsOpened
	{
		get{ return status == STATUS_OPENED; }
	}

	public bool IsClosed
	{
		get{ return status == STATUS_CLOSED; }
	}
	
	public bool IsEmpty
	{
		get{ return status == STATUS_EMPTY; }
	}

}
