/*
 * An empty component with no fields or behavior, so attaching it changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class WrapLineBreak : MonoBehaviour{}
