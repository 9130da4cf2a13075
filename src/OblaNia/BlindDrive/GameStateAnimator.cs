/*
 * Copies the current game state into the Animator's integer parameter "GameState" every frame, so
 * animator transitions can follow it.
 */
using UnityEngine;

namespace OblaNia.BlindDrive
{
    [RequireComponent(typeof(Animator))]
    public class GameStateAnimator : MonoBehaviour
    {
        private GameState _gameState;

        private int _gameStateParam;

        private Animator _animator;

        private void Awake()
        {
            _gameStateParam = Animator.StringToHash("GameState");
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            // With no current game, Cutscene is used.
            var state = Game.current != null ? Game.current.GameState : GameState.Cutscene;
            _animator.SetInteger(_gameStateParam, (int)state);
        }
    }
}
