/// <summary>
/// Swings the object along its local x axis as a sine of real time since Start, scaled by swing,
/// rate and direction taken from the skill's track parameters when path data is pushed.
/// </summary>
public class BulletHarmonicPath : BulletPath {
	float startPathTime;
	float swing = 0f;
	float rate = 0f;
	float trackDir = 0f;
	public BulletHarmonicPath () {

	}
	override protected void Start () {
		base.Start ();
		this.startPathTime = UnityEngine.Time.realtimeSinceStartup;
	}

	override public void pushPathData (UnityEngine.Vector2 force, CastSkill castSkill, SkillData skillData, float releasePower) {
		base.pushPathData (force, castSkill, skillData, releasePower);
		this.pushParam ();
	}
	void pushParam() {
		System.Collections.Generic.List<string> args;
		// A missing key leaves the field at 0, which holds the object still; the default applies
		// only when the key exists with no arguments.
		if (this.skillData.trackParam.TryGetValue ("swing", out args)) {
			this.swing = args.Count > 0 ? float.Parse( args [0]) : 0.5f;
		}
		if (this.skillData.trackParam.TryGetValue ("rate", out args)) {
			this.rate = args.Count > 0 ? float.Parse( args [0]) : 20f;
		}
		if (this.skillData.trackParam.TryGetValue ("dir", out args)) {
			this.trackDir = args.Count > 0 ? float.Parse( args [0]) : 1f;
		}
	}

	void UpdatePos () {
		float timespan = UnityEngine.Time.realtimeSinceStartup - this.startPathTime;
		// Y and z are reset to 0 each frame; with swing 0.5, rate 20 and dir 1, x reaches 0.5 at
		// about 0.0785 s.
		transform.localPosition = this.trackDir*this.swing*UnityEngine.Mathf.Sin(timespan * this.rate) * UnityEngine.Vector3.right;
	}
	override protected void Update () {
		UpdatePos ();
	}
}
