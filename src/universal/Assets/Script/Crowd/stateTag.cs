/// <summary>
/// The behavioral states of a CrowdMember
/// </summary>
public enum stateTag {
	/// <summary>
	/// Values count from 0 in this order; inserting one renumbers all later ones.
	/// </summary>
	Initialized,
	Idle,
	Walking,
	Locked,
	Searching,
	Trapped,
	Confused,
	Stumbling,
	Exploding,
	BlownBack,
	OffScreen,
	Rescued,
	Dead
}
