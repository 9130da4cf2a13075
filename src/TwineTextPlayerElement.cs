/*
 * Holds a Cradle StoryOutput reference set in the inspector and has no behavior of its own.
 */
using UnityEngine;
using Cradle;

public class TwineTextPlayerElement : MonoBehaviour { 
	public StoryOutput SourceOutput;
}
