/*
 * Four assembly-level attributes that each carry one System.Type. The two provider attributes
 * share one contract and mark their type so that trimming keeps its public parameterless
 * constructor. The two declaration attributes carry a model type with no such marking.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zalsabex.BitsManagement;

/// <summary>
/// Names the wiring provider type of an assembly.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class BitsWiringProviderAttribute : System.Attribute
{
    /// <summary>
    /// The annotation tells the trimmer to keep the public parameterless constructor of whatever
    /// type is passed, so reflection can still create it after trimming.
    /// </summary>
    public BitsWiringProviderAttribute(
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
        System.Type providerType)
    {
        ProviderType = providerType;
    }

    /// <summary>
    /// The property repeats the annotation so the constraint carries to code that reads
    /// ProviderType and creates an instance from it.
    /// </summary>
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
    public System.Type ProviderType { get; }
}

/// <summary>
/// The short name for <see cref="BitsWiringProviderAttribute"/>.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class BitsWiringAttribute : System.Attribute
{
    public BitsWiringAttribute(
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
        System.Type providerType)
    {
        ProviderType = providerType;
    }

    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
    public System.Type ProviderType { get; }
}

/// <summary>
/// Names the build's bit-declaration model type.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class BitsDeclarationsAttribute : System.Attribute
{
    public BitsDeclarationsAttribute(System.Type modelType)
    {
        ModelType = modelType;
    }

    public System.Type ModelType { get; }
}

/// <summary>
/// Names an additional bit-declaration model type.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
public sealed class BitsDeclarationSourceAttribute : System.Attribute
{
    /// <summary>
    /// AllowMultiple is true here, so an assembly may carry several of these, unlike the other
    /// three attributes.
    /// </summary>
    public BitsDeclarationSourceAttribute(System.Type modelType)
    {
        ModelType = modelType;
    }

    public System.Type ModelType { get; }
}
