// Replacement for InControl's PlayerTwoAxisAction (the menu move action handed to InControlInputModule), written from this game's callers.
using UnityEngine;

namespace InControl
{
    // Four actions read as two axes: X = right - left, Y = up - down. Pressed while any of the four is.
    public class PlayerTwoAxisAction
    {
        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            Left = negativeX;
            Right = positiveX;
            Down = negativeY;
            Up = positiveY;
        }

        internal PlayerAction Left { get; }
        internal PlayerAction Right { get; }
        internal PlayerAction Down { get; }
        internal PlayerAction Up { get; }

        public float X { get { return Right.Value - Left.Value; } }

        public float Y { get { return Up.Value - Down.Value; } }

        public Vector2 Value { get { return new Vector2(X, Y); } }

        public bool IsPressed { get { return Left.IsPressed || Right.IsPressed || Down.IsPressed || Up.IsPressed; } }
    }
}
