// Replaces the iTween tweening plugin: move, rotate, scale and punch-scale tweens run by a component's Update.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Five of the many ease types that the real iTween offers.
	/// </summary>
	public enum EaseType { linear, easeOutSine, easeOutQuad, easeInQuad, easeOutExpo }
	enum Kind { Move, Rotate, Scale, Punch }

	Kind kind;
	Vector3 from, to; // a punch keeps the original scale in from and the amount in to
	int axes; // bits x 1, y 2, z 4: the axes a tween writes; the others keep their value
	float time, elapsed;
	EaseType ease;
	string onComplete;
	bool done;

	public static Hashtable Hash(params object[] args) {
		Hashtable h = new Hashtable(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Add(target, Kind.Move, args, false); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("x", position.x, "y", position.y, "z", position.z, "time", time)); }
	public static void MoveBy(GameObject target, Hashtable args) { Add(target, Kind.Move, args, true); }
	public static void RotateTo(GameObject target, Hashtable args) { Add(target, Kind.Rotate, args, false); }
	public static void ScaleTo(GameObject target, Hashtable args) { Add(target, Kind.Scale, args, false); }
	public static void PunchScale(GameObject target, Vector3 amount, float time) { Add(target, Kind.Punch, Hash("x", amount.x, "y", amount.y, "z", amount.z, "time", time), false); }

	public static void Stop(GameObject target) {
		foreach (iTween t in target.GetComponents<iTween>()) t.Kill();
	}

	static void Add(GameObject target, Kind kind, Hashtable args, bool relative) {
		Hashtable h = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		foreach (iTween old in target.GetComponents<iTween>()) if (old.kind == kind) old.Kill();
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.time = h["time"] != null ? Convert.ToSingle(h["time"]) : 1f;
		object e = h["easetype"];
		t.ease = e is EaseType ? (EaseType)e : e != null ? (EaseType)Enum.Parse(typeof(EaseType), e.ToString(), true) : EaseType.easeOutExpo;
		// Only the method name is read: iTween's oncompletetarget and oncompleteparams keys are
		// ignored, so the message goes to the tweened object with no argument.
		t.onComplete = h["oncomplete"] as string;
		t.from = t.Current();
		t.to = kind == Kind.Punch ? Vector3.zero : t.from;
		float[] v = { t.to.x, t.to.y, t.to.z };
		string[] keys = { "x", "y", "z" };
		for (int i = 0; i < 3; i++) {
			// Rotation tweens write only z here, whereas iTween's RotateTo turns all three axes.
			if (h[keys[i]] == null || (kind == Kind.Rotate && i < 2)) continue;
			t.axes |= 1 << i;
			v[i] = (relative ? v[i] : 0f) + Convert.ToSingle(h[keys[i]]);
		}
		t.to = new Vector3(v[0], v[1], v[2]);
		if (kind == Kind.Punch) t.axes = 7;
	}

	Vector3 Current() {
		return kind == Kind.Move ? transform.position : kind == Kind.Rotate ? transform.eulerAngles : transform.localScale;
	}

	void Apply(Vector3 v) {
		Vector3 c = Current();
		if ((axes & 1) == 0) v.x = c.x;
		if ((axes & 2) == 0) v.y = c.y;
		if ((axes & 4) == 0) v.z = c.z;
		if (kind == Kind.Move) transform.position = v;
		else if (kind == Kind.Rotate) transform.eulerAngles = v;
		else transform.localScale = v;
	}

	static float Ease(EaseType e, float p) {
		switch (e) {
			case EaseType.linear: return p;
			case EaseType.easeOutSine: return Mathf.Sin(p * Mathf.PI / 2f);
			case EaseType.easeOutQuad: return 1f - (1f - p) * (1f - p);
			case EaseType.easeInQuad: return p * p;
			default: return 1f - Mathf.Pow(2f, -10f * p);
		}
	}

	void Update() {
		if (done) return;
		elapsed += Time.deltaTime;
		if (elapsed < time) {
			float p = elapsed / time, k = Ease(ease, p);
			if (kind == Kind.Punch) Apply(from + to * (Mathf.Sin(p * Mathf.PI * 6f) * (1f - p)));
			else if (kind == Kind.Rotate) Apply(new Vector3(0, 0, from.z + Mathf.DeltaAngle(from.z, to.z) * k));
			else Apply(from + (to - from) * k);
			return;
		}
		Apply(kind == Kind.Punch ? from : to);
		done = true;
		Destroy(this);
		if (!string.IsNullOrEmpty(onComplete)) gameObject.SendMessage(onComplete);
	}

	// A punch stopped halfway puts the scale back, so a new punch starts from the true original.
	void Kill() {
		if (done) return;
		done = true;
		if (kind == Kind.Punch) Apply(from);
		Destroy(this);
	}
}
