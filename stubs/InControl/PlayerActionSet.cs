// Replacement for InControl's PlayerActionSet (base of the game's Controls), written from this game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    // A set of actions. Every live set updates its actions once a frame, at the start of the frame
    // (EngineHost.FrameStarting), in the order they were created; EngineHost.Reset forgets all sets.
    public abstract class PlayerActionSet
    {
        static readonly List<PlayerActionSet> Live = new List<PlayerActionSet>();

        static PlayerActionSet()
        {
            EngineHost.FrameStarting += UpdateAll;
            EngineHost.Resetting += Live.Clear;
        }

        readonly List<PlayerAction> _actions = new List<PlayerAction>();

        protected PlayerActionSet()
        {
            Live.Add(this);
        }

        public PlayerAction CreatePlayerAction(string name)
        {
            PlayerAction action = new PlayerAction(name);
            _actions.Add(action);
            return action;
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            return new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
        }

        static void UpdateAll()
        {
            foreach (PlayerActionSet set in Live.ToArray())
            {
                foreach (PlayerAction action in set._actions)
                {
                    action.Update();
                }
            }
        }
    }
}
