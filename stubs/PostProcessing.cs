/*
 * Stand-in for Unity's Post-processing stack (UnityEngine.Rendering.PostProcessing): a layer that
 * holds effect settings and the LensDistortion effect's parameters. Nothing is rendered.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing;

public sealed class ParameterOverride<T>
{
    public T value;
}

public class PostProcessEffectSettings : ScriptableObject
{
    public bool active = true;
    public ParameterOverride<bool> enabled = new();
}

public sealed class LensDistortion : PostProcessEffectSettings
{
    public ParameterOverride<float> intensity = new();
    public ParameterOverride<float> intensityX = new() { value = 1f };
    public ParameterOverride<float> intensityY = new() { value = 1f };
    public ParameterOverride<float> centerX = new();
    public ParameterOverride<float> centerY = new();
    public ParameterOverride<float> scale = new() { value = 1f };
}

public sealed class PostProcessLayer : MonoBehaviour
{
    public bool haveBundlesBeenInited = true;
    /// <summary>The effects in force for this camera, set by the host's part.</summary>
    public readonly List<PostProcessEffectSettings> settings = new();
    public T GetSettings<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();
}
