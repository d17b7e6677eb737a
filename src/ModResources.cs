using System;
using System.Linq;
using Pigeon.UI;
using UnityEngine;

namespace MycoMenuLib;

/// <summary>
/// Live prefabs borrowed from the loaded game, the same way ModUI borrows its other templates.
/// A prefab that is not loaded stays null and is looked up again on the next read.
/// </summary>
internal class ModResources
{
    internal static readonly ModResources Instance = new();

    private ToggleOption _toggleOption;
    private SliderOption _sliderOption;
    private DefaultButton _normalButton;

    internal ToggleOption ToggleOption => _toggleOption != null ? _toggleOption : _toggleOption = Find<ToggleOption>(_ => true);

    internal SliderOption SliderOption => _sliderOption != null ? _sliderOption : _sliderOption = Find<SliderOption>(_ => true);

    // The plain button, not a derived one such as the rebind row's DoubleDefaultButton.
    internal DefaultButton NormalButton => _normalButton != null ? _normalButton : _normalButton = Find<DefaultButton>(button => button.GetType() == typeof(DefaultButton));

    private static T Find<T>(Func<T, bool> match) where T : UnityEngine.Object =>
        UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include).FirstOrDefault(match)
        ?? Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(match);
}
