using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OblaNia.BlindDrive
{
    /// <summary>
    /// Add to any button to play MenuShared.SfxNavigate when it is selected during keyboard/gamepad navigation,
    /// but not when it is selected during mouse navigation.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonSfx : MonoBehaviour, ISelectHandler
    {
        //// Implementation

        Button _button;

        void Awake()
        {
            // RequireComponent ensures a Button exists.
            _button = GetComponent<Button>();
        }

        //// Implementation of ISelectHandler

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            // Disabled or non-interactable buttons stay silent even when selected.
            if (!_button.enabled || !_button.IsInteractable()) { return; }

            // Plays only while the move action is held, so a selection made without it, such as by
            // pointer, stays silent.
            if (App.current.Menu.InputModule.MoveAction.IsPressed)
            {
                App.current.Menu.PlaySound(App.current.Menu.SfxNavigate);
            }
        }
    }
}
