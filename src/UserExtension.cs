/*
 * Serializable extension whose phase comes from its finish time and status. It is building until
 * the finish time passes, then needs finalization while its status is not ready, and is ready once
 * its status is set to ready.
 */
using System;

[Serializable]
public class UserExtension : BaseIdClass
{
	public const int STATUS_NOT_READY = 0;
	public const int STATUS_READY = 1;
	
	public int extensionId;
	public int status;
	public int startTime;
	public int finishTime;
	
	public UserExtension(int extId, ExtensionConfiguration extConf)
	{
		extensionId = extId;
		startTime = Helpers.GetCurrentTime();
		// The finish time is the current time plus the configured time: now 1000 with time 60
		// gives 1060.
		finishTime = Helpers.GetCurrentTime() + extConf.time;
		status = STATUS_NOT_READY;
	}
	
	public bool isBuilding 
	{
		// At exactly the finish time the extension still counts as building, because needFinalize
		// and isReady require the time to be strictly later. A finishTime of 0 makes all three
		// checks false.
		get { return finishTime > 0 && finishTime >= Helpers.GetCurrentTime(); }
	}
	
	public bool needFinalize
	{
		get { return finishTime > 0 && finishTime < Helpers.GetCurrentTime() && status == STATUS_NOT_READY; }
	}
	
	public bool isReady
	{
		get { return finishTime > 0 && finishTime < Helpers.GetCurrentTime() && status == STATUS_READY; }
	}
}
