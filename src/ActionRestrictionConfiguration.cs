// Condition on a special offer (item pack action_id): condition_type 1 minimum level, 2 minimum PaySum, 5 maximum PaySum.
[System.Serializable]
public class ActionRestrictionConfiguration : BaseIdClass {

	public int action_id;
	public int condition_type;
	public float condition_value;
}
