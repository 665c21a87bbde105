// Stand-in for the iTween animation plug-in: nothing animates; a ...To/...By call sets its end value at once, Punch*, MoveFrom, Stop and CameraFade* change nothing.
using System;
using System.Collections;
using UnityEngine;

public class iTween
{
	public enum LoopType
	{
		none,
		pingPong,
	}

	public enum EaseType
	{
		linear,
		easeInExpo,
		easeInOutCirc,
	}

	// Like iTween, the keys are kept in lower case ("isLocal" is "islocal").
	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i].ToString().ToLower()] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		bool isLocal = args.Contains("islocal") && (bool)args["islocal"];
		Vector3 position = isLocal ? target.transform.localPosition : target.transform.position;
		if (args.Contains("position"))
			position = (Vector3)args["position"];
		position = Components(position, args);
		if (isLocal)
			target.transform.localPosition = position;
		else
			target.transform.position = position;
	}

	public static void MoveFrom(GameObject target, Vector3 position, float time)
	{
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Vector3 scale = target.transform.localScale;
		if (args.Contains("scale"))
			scale = (Vector3)args["scale"];
		target.transform.localScale = Components(scale, args);
	}

	public static void ScaleBy(GameObject target, Vector3 amount, float time)
	{
		Vector3 scale = target.transform.localScale;
		target.transform.localScale = new Vector3(scale.x * amount.x, scale.y * amount.y, scale.z * amount.z);
	}

	public static void AudioTo(GameObject target, Hashtable args)
	{
		// Only volume is applied. A pitch key, which iTween also tweens, is ignored.
		if (args.Contains("volume"))
			target.audio.volume = Convert.ToSingle(args["volume"]);
	}

	public static void PunchScale(GameObject target, Hashtable args)
	{
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
	}

	public static void PunchPosition(GameObject target, Hashtable args)
	{
	}

	public static void Stop(GameObject target)
	{
	}

	public static GameObject CameraFadeAdd(Texture2D texture, int depth)
	{
		// This is always null here, while iTween returns the fade object it creates.
		return null;
	}

	public static void CameraFadeFrom(float amount, float time)
	{
	}

	public static void CameraFadeTo(float amount, float time)
	{
	}

	static Vector3 Components(Vector3 v, Hashtable args)
	{
		if (args.Contains("x"))
			v.x = Convert.ToSingle(args["x"]);
		if (args.Contains("y"))
			v.y = Convert.ToSingle(args["y"]);
		if (args.Contains("z"))
			v.z = Convert.ToSingle(args["z"]);
		return v;
	}
}
