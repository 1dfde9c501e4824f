/*
 * Serializable maintenance state: two warning flags, the time until maintenance, and an active
 * flag.
 */
using System;

[Serializable]
public struct MaintenanceData
{
	public bool shouldWarn;
	public bool alreadyWarned;
	public int maintenanceIn;
	public bool maintenance;
}
