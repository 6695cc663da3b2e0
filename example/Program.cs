// The start: does Unity's part for the doll. Builds the scene, launches the doll with the strength (0..1) and goal
// given on the command line, runs the frames until it rests, prints what happened, then plays the replay back.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
	private static readonly HashSet<string> Shown = new HashSet<string>();

	public static void Main(string[] args)
	{
		var strength = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0.9f;
		var scene = Scene.Build(args.Length > 1 ? args[1] : "none", args.Length > 2 ? args[2] : "");
		var doll = scene.Doll;
		var rested = false;
		doll.MoveStart += () => { rested = false; Console.WriteLine("move start"); };
		doll.MoveEnd += () => { rested = true; Console.WriteLine("move end"); };
		doll.PartHit += (part, damage) => Console.WriteLine("hit: " + part.name + " " + damage);

		Console.WriteLine("== launch at " + strength);
		scene.Game.ReplayManager.StartRecording();
		doll.StartSimulate(strength);
		Scene.Run(() => Watch(scene) && rested);

		Console.WriteLine("== totals");
		Console.WriteLine("score " + scene.Game.ScorePanel.Score + ", air time " + doll.TotalAirTime.ToString("F2")
			+ " s, flips " + doll.TotalFlipCount + ", bone breaks " + doll.TotalBoneBreaksCount);
		foreach (var bone in doll.BrokenBones)
		{
			Console.WriteLine("broken " + bone.Key + " x" + bone.Value);
		}

		var welded = 0;
		foreach (var holder in doll.Holders)
		{
			welded += holder.parent.GetComponent<FixedJoint>() != null ? 1 : 0;
		}

		Console.WriteLine("holders welded " + welded + ", goal " + (scene.Game.Goal == null ? "none" : scene.Game.Goal.Type + " " + App.UserData.GoalValue.Value));

		Console.WriteLine("== replay");
		doll.ClearPartsColor();
		scene.Game.ReplayManager.Play();
		Scene.Run(() => Watch(scene) && !scene.Game.ReplayManager.IsPlaying);

		Console.WriteLine("== gizmos");
		doll.SendMessage("OnDrawGizmos");
	}

	/// <summary>Prints what the frame shows that the last did not; true once the time scale is back to normal.</summary>
	private static bool Watch(Scene scene)
	{
		foreach (var behaviour in Enum.GetNames(typeof(DollBehaviourType)))
		{
			Show("behaviour " + behaviour, behaviour == scene.Doll.Behaviour.ToString());
		}

		foreach (var part in scene.Parts.Values)
		{
			Show("tint " + part.name, part.GetComponent<SpriteRenderer>().color.g < 1);
			Show("bone shown " + part.name, part.transform.Find("bone").gameObject.activeSelf);
		}

		Show("slow motion", Time.timeScale < 1);
		return Time.timeScale >= 1;
	}

	private static void Show(string what, bool state)
	{
		if (state && Shown.Add(what))
		{
			Console.WriteLine("[" + Time.time.ToString("F2") + " s] " + what);
		}
		else if (!state)
		{
			Shown.Remove(what);
		}
	}
}
